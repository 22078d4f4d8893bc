// The start: does the engine's part and no more. Scene.Build lays the scene out in code, as a scene
// file would hold it; Main runs it from keys typed on standard input and prints what it shows.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;

public class Scene
{
    /// <summary>
    /// Seconds per frame, handed to Engine.Frame as Time.deltaTime; 50 frames make one second of
    /// play.
    /// </summary>
    public const float Step = 0.02f;

    /// <summary>
    /// Maps the words typed on standard input to keys; Main turns away any line with a word not in
    /// it, so the indexer in Run only meets known words.
    /// </summary>
    static readonly Dictionary<string, KeyCode> keyCodes = new Dictionary<string, KeyCode>
    {
        { "up", KeyCode.UpArrow }, { "down", KeyCode.DownArrow }, { "right", KeyCode.RightArrow }, { "left", KeyCode.LeftArrow },
        { "space", KeyCode.Space }, { "r", KeyCode.R }, { "t", KeyCode.T }, { "c", KeyCode.C },
    };

    public carroscript car;
    public sc_gridgen grid;
    public ChangeWater water;
    /// <summary>
    /// Keys set by the previous Run, released at the start of the next one.
    /// </summary>
    List<KeyCode> held = new List<KeyCode>();

    public static Scene Build()
    {
        // Must come first: every new GameObject adds itself to the engine's object list, so this
        // empties the last scene's objects, input and clock before this scene's objects are made.
        Engine.Clear();
        Scene scene = new Scene();
        Box("ground", new Vector3(0, -0.5f, 0), new Vector3(400, 1, 400), false);

        // The car's nose is its +x (right) axis, which the wheels push along and the camera follows.
        GameObject car = new GameObject("car");
        car.transform.position = new Vector3(0, 1, 0);
        car.AddComponent<Rigidbody>();
        car.AddComponent<velocity_car>().car_Object = car;
        carroscript driver = scene.car = car.AddComponent<carroscript>();
        driver.carname = "player";
        driver.controled = true;
        driver.timed = true;
        driver.roda_f = new float[] { 1, 1, 1, 1 };
        driver.f_multiplier = 100;
        driver.def_drag = 0.3f;
        driver.def_rot_drag = 6;
        driver.dragmin = 0.6f;
        driver.marchas = new float[] { 40, 80, 120 };
        driver.marcha_multi = new float[] { 1.5f, 1.2f, 1 };
        driver.rodas = new Transform[4];
        driver.eixo = new Transform[2];
        driver.eixo_inv = new Transform[2];
        for (int i = 0; i < 4; i++)
        {
            // Wheels 0 and 1 sit at x = 1.2, the nose end, and are the only ones with rotavel set
            // and with axles; i = 2 gives (-1.2, 0.8) and i = 3 gives (-1.2, -0.8).
            float x = i < 2 ? 1.2f : -1.2f, z = i % 2 == 0 ? 0.8f : -0.8f;
            // Made at world coordinates and parented afterwards, which keeps the world position,
            // so with the car at y 1 the wheel sits 0.6 below its centre; as triggers the wheels
            // do not stop raycasts.
            GameObject wheel = Box("wheel" + i, new Vector3(x, 0.4f, z), new Vector3(0.8f, 1, 0.4f), true);
            wheel.transform.parent = car.transform;
            sc_suspension suspension = wheel.AddComponent<sc_suspension>();
            suspension.rootcar = car;
            suspension.part = wheel.AddComponent<ParticleSystem>();
            suspension.rotavel = i < 2;
            driver.rodas[i] = wheel.transform;
            if (i < 2)
            {
                // A straight axle's up points along the car's z; steering leans it toward the nose.
                driver.eixo[i] = Empty("axle" + i, new Vector3(x, 1, z), Quaternion.Euler(90, 0, 0), car.transform);
                driver.eixo_inv[i] = Empty("axle_inv" + i, new Vector3(-x, 1, z), Quaternion.identity, car.transform);
            }
        }
        // Traced through Euler, the up vectors come out as (0.5, 0, 0.87) for dir_right, (-0.5, 0,
        // 0.87) for dir_left and (0, 0, 1) for dir_straight.
        driver.dirs = new Transform[] {
            Empty("dir_right", new Vector3(0, 1, 0), Quaternion.Euler(90, 30, 0), car.transform),
            Empty("dir_left", new Vector3(0, 1, 0), Quaternion.Euler(90, -30, 0), car.transform),
            Empty("dir_straight", new Vector3(0, 1, 0), Quaternion.Euler(90, 0, 0), car.transform) };
        // A trigger box over the car's centre, 3 long along the nose, with its own sc_suspension
        // pointing back at the car.
        GameObject body = Box("carrotriger", new Vector3(0, 1, 0), new Vector3(3, 1, 1.6f), true);
        body.transform.parent = car.transform;
        body.AddComponent<sc_suspension>().rootcar = car;
        driver.carrotriger = body.transform;
        // These three stay unparented, so they do not move with the car; the checkpoint is 20
        // units ahead of the start along +x.
        driver.lastCP = Empty("checkpoint", new Vector3(20, 3, 0), Quaternion.identity, null);
        driver.locker = Empty("start line", new Vector3(0, 1, 0), Quaternion.identity, null);
        driver.thecam = Empty("camera", new Vector3(0, 5, -15), Quaternion.identity, null);

        // The grid, over a patch of ground with two obstacles; its probes float clear of the ground.
        GameObject probe = Prefab("probe");
        probe.AddComponent<Collider>().isTrigger = true;
        probe.AddComponent<sc_griddetect>();
        GameObject area = Prefab("area");
        IA_area links = area.AddComponent<IA_area>();
        // Eight link slots; Instantiate copies array fields, so each area made from this prefab
        // gets arrays of its own.
        links.next = new Transform[8];
        links.next_st = new float[8];
        links.next_siz = new float[8];
        links.next_dir = new byte[8];
        GameObject gridObject = new GameObject("grid");
        gridObject.transform.position = new Vector3(-30, 1, 40);
        sc_gridgen grid = scene.grid = gridObject.AddComponent<sc_gridgen>();
        grid.qx = 8;
        grid.qz = 5;
        grid.tx = 2;
        grid.tz = 2;
        grid.dolink = true;
        grid.fab = probe.transform;
        grid.areafab = area.transform;
        grid.pivotfab = Prefab("pivot").transform;
        // Solid boxes standing from y 0 to 4; obstacle1 spans x -26.5 to -25.5 and z 41.5 to 44.5.
        Box("obstacle1", new Vector3(-26, 2, 43), new Vector3(1, 4, 3), false);
        Box("obstacle2", new Vector3(-20, 2, 46), new Vector3(1, 4, 1), false);

        // Only water0 starts active; the other two are made inactive.
        GameObject[] waters = new GameObject[3];
        for (int i = 0; i < 3; i++)
        {
            waters[i] = new GameObject("water" + i);
            waters[i].AddComponent<Renderer>();
            waters[i].AddComponent<WaterMovement>();
            waters[i].SetActiveRecursively(i == 0);
        }
        scene.water = new GameObject("waters").AddComponent<ChangeWater>();
        scene.water.waters = waters;
        return scene;
    }

    /// <summary>
    /// The collider is a box centred on position with size as its full extent; trigger false makes
    /// it solid to raycasts.
    /// </summary>
    static GameObject Box(string name, Vector3 position, Vector3 size, bool trigger)
    {
        GameObject box = new GameObject(name);
        box.transform.position = position;
        box.transform.localScale = size;
        box.AddComponent<Collider>().isTrigger = trigger;
        return box;
    }

    /// <summary>
    /// Position and rotation are set before the parent, and setting a parent keeps the world pose,
    /// so both are world values; a null parent leaves it at the root.
    /// </summary>
    static Transform Empty(string name, Vector3 position, Quaternion rotation, Transform parent)
    {
        Transform empty = new GameObject(name).transform;
        empty.position = position;
        empty.rotation = rotation;
        empty.parent = parent;
        return empty;
    }

    // A prefab is kept inactive, so that it runs nothing; its copies are active.
    static GameObject Prefab(string name)
    {
        GameObject prefab = new GameObject(name);
        prefab.SetActiveRecursively(false);
        return prefab;
    }

    /// <summary>
    /// Runs frames of Step seconds with the named keys held, each pressed down in the first frame.
    /// </summary>
    public void Run(int frames, params string[] keys)
    {
        // Releasing every key first means a key named again in the next Run is pressed anew, so
        // GetKeyDown sees it in that Run's first frame too.
        foreach (KeyCode key in held)
            Input.SetKey(key, false);
        held = keys.Select(k => keyCodes[k]).ToList();
        foreach (KeyCode key in held)
            Input.SetKey(key, true);
        // Opposite keys cancel: up with down gives 0, up alone 1, down alone -1.
        Input.SetAxis("Vertical", (keys.Contains("up") ? 1 : 0) - (keys.Contains("down") ? 1 : 0));
        Input.SetAxis("Horizontal", (keys.Contains("right") ? 1 : 0) - (keys.Contains("left") ? 1 : 0));
        for (int i = 0; i < frames; i++)
            Engine.Frame(Step);
    }

    public string Report()
    {
        StringBuilder text = new StringBuilder("hud:");
        foreach (var label in GUI.labels)
            text.Append(" [" + label.text + (label.color.g == 0 ? ", red" : "") + "]");
        Transform t = car.transform;
        // With the nose on +x, heading is the yaw about y: a +90 turn moves right to (0, 0, -1),
        // and atan2(1, 0) gives 90; values run from -180 to 180.
        double heading = Math.Atan2(-t.right.z, t.right.x) * 180 / Math.PI;
        text.AppendLine().AppendFormat(CultureInfo.InvariantCulture, "car: at {0}, heading {1:F1} deg, gear {2}, camera {3} at {4}",
            t.position, heading, car.marcha, car.cam_type, car.thecam.position);
        // Reads the first active water, numbered from 1 in the output.
        int shown = Array.FindIndex(water.waters, w => w.activeSelf);
        Material material = water.waters[shown].GetComponent<Renderer>().material;
        text.AppendLine().AppendFormat(CultureInfo.InvariantCulture, "water: {0} of {1} shown, offset {2}, alpha {3:F2}, scale {4}",
            shown + 1, water.waters.Length, material.mainTextureOffset, material.color.a, material.mainTextureScale);
        // Areas are listed only once the grid reports linked.
        for (int i = 0; grid.linked && i < grid.final_area.length; i++)
        {
            IA_area a = (grid.final_area[i] as Transform).GetComponent<IA_area>();
            text.AppendLine().AppendFormat("area {0}: px {1} pz {2} stx {3} stz {4}, links:", a.name, a.px, a.pz, a.stx, a.stz);
            for (int n = 0; n < a.nexts; n++)
                text.AppendFormat(CultureInfo.InvariantCulture, " {0} {1} from {2} size {3};", "+x -x +z -z".Split(' ')[a.next_dir[n]], a.next[n].name, a.next_st[n], a.next_siz[n]);
        }
        return text.ToString();
    }

    static void Main()
    {
        Scene scene = Build();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            int frames;
            // A line is refused with the help text, and nothing runs, when it is empty, starts
            // with no number or one below 1, or names a key outside keyCodes; "50 up space" runs
            // one second with both held.
            if (words.Length == 0 || !int.TryParse(words[0], out frames) || frames < 1 || !words.Skip(1).All(keyCodes.ContainsKey))
            {
                Console.WriteLine("type: N key... to run N frames of 0.02 s with the keys held (keys: up down right left space r t c)");
                continue;
            }
            scene.Run(frames, words.Skip(1).ToArray());
            // The report follows each run, showing the state after its last frame.
            Console.WriteLine(scene.Report());
        }
    }
}
