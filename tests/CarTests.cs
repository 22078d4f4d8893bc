/*
 * These tests drive the player car through a built scene, holding named keys for a given number of
 * frames with Scene.Run and then checking the car's rigidbody, its carroscript fields, the camera,
 * the HUD labels and the wheel dust. Each test builds a fresh scene, most of them through Settled,
 * so no state carries over between tests. The expected numbers assume frames of 0.02 seconds: 100
 * frames make the 2-second T cooldown, and 50 frames make a timer of 1.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// The engine's stand-in keeps one scene at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>What the player car does, through the example's scene and its typed keys.</summary>
public class CarTests
{
    // Two frames: the wheels' triggers touch the ground from the second on.
    internal static Scene Settled()
    {
        Scene scene = Scene.Build();
        scene.Run(2);
        return scene;
    }

    internal static void Near(Vector3 expected, Vector3 actual)
    {
        // Compares by the length of the difference rather than per component, so the total error
        // on all three axes must stay under 0.001.
        Assert.True((expected - actual).magnitude < 1e-3f, "expected " + expected + ", was " + actual);
    }

    static Rigidbody Body(Scene scene)
    {
        return scene.car.GetComponent<Rigidbody>();
    }

    // Lifts the car 10 over the ground with T, after its 2-second cooldown.
    static void IntoTheAir(Scene scene)
    {
        // The 100 frames are 2 seconds at 0.02 seconds a frame, which covers the cooldown, so T
        // acts on the next frame.
        scene.Run(100);
        scene.Run(1, "t");
    }

    static (Rect position, string text, Color color) Label(string start)
    {
        // Single throws unless exactly one HUD label of the current frame starts with the prefix,
        // so each prefix a test uses must be unique.
        return GUI.labels.Single(l => l.text.StartsWith(start));
    }

    [Fact]
    public void Up_pushes_the_car_along_its_wheels_and_down_with_half_the_force()
    {
        Scene forward = Settled();
        // One frame of up from rest gives 0.24 along x, and one frame of down gives -0.12, which
        // is the half-force rule.
        forward.Run(1, "up");
        Near(new Vector3(0.24f, 0, 0), Body(forward).velocity);
        Scene back = Settled();
        back.Run(1, "down");
        Near(new Vector3(-0.12f, 0, 0), Body(back).velocity);
    }

    [Fact]
    public void The_gear_follows_the_speed_through_marchas()
    {
        Scene scene = Settled();
        velocity_car speed = scene.car.GetComponent<velocity_car>();
        scene.Run(1, "up");
        Assert.Equal(0, scene.car.marcha);
        // The 1000-frame cap makes a car that never reaches the speed fail at the next assert
        // instead of looping forever; 40 and 80 are the speeds where marcha becomes 1 and 2.
        for (int i = 0; i < 1000 && speed.velocity < 40; i++)
            scene.Run(1, "up");
        Assert.Equal(1, scene.car.marcha);
        for (int i = 0; i < 1000 && speed.velocity < 80; i++)
            scene.Run(1, "up");
        Assert.Equal(2, scene.car.marcha);
    }

    [Fact]
    public void Space_turns_the_drift_drag_around()
    {
        Scene scene = Settled();
        scene.Run(10, "up");
        // The drag is 0.3 times 0.4 when driving normally, and it becomes 0.3 times 0.6 while
        // space is held.
        Assert.Equal(0.3f * 0.4f, Body(scene).drag, 4);
        scene.Run(1, "up", "space");
        Assert.Equal(0.3f * 0.6f, Body(scene).drag, 4);
    }

    [Fact]
    public void Right_and_left_turn_the_front_axles_toward_dirs_and_yaw_the_car()
    {
        Scene scene = Settled();
        carroscript car = scene.car;
        scene.Run(30, "up");
        scene.Run(20, "up", "right");
        // dirs holds the targets that the front axles turn to: index 0 with right, index 1 with
        // left and index 2 once the keys are released. eixo[0] and eixo[1] are compared against
        // them in turn.
        Near(car.dirs[0].up, car.eixo[0].up);
        Assert.True(Body(scene).angularVelocity.y > 0);
        Assert.True(car.transform.right.z < 0);
        scene.Run(40, "up", "left");
        Near(car.dirs[1].up, car.eixo[1].up);
        Assert.True(Body(scene).angularVelocity.y < 0);
        scene.Run(20, "up");
        Near(car.dirs[2].up, car.eixo[0].up);
    }

    [Fact]
    public void Backing_up_flips_the_steering_couple()
    {
        Scene scene = Settled();
        scene.Run(30, "down");
        scene.Run(20, "down", "right");
        // Right with down gives a negative yaw, the opposite of right with up.
        Assert.True(Body(scene).angularVelocity.y < 0);
    }

    [Fact]
    public void In_the_air_horizontal_yaws_the_car_hangtime_counts_and_no_drag_is_left()
    {
        Scene scene = Settled();
        IntoTheAir(scene);
        scene.Run(25, "right");
        Assert.True(Body(scene).angularVelocity.y > 0);
        // 25 airborne frames of 0.02 seconds, counted 20 to a second, give a hangtime of 10.
        Assert.Equal(25 * 0.02f * 20, scene.car.hangtime, 3);
        Assert.Equal(0, Body(scene).drag);
    }

    [Fact]
    public void Reaching_cpmax_checkpoints_starts_a_lap_and_keeps_its_time()
    {
        Scene scene = Settled();
        scene.Run(48);
        // The timer counts from the scene's first frame: 2 settling frames plus 48 make 50 frames
        // at 0.02, which is 1.
        Assert.Equal(1f, scene.car.timer, 3);
        // A CP_num of 29 leaves laps at 1, and 30 starts lap 2. After 52 frames, 1.04 moves into
        // last_timer and the timer and CP_num go back to 0.
        scene.car.CP_num = 29;
        scene.Run(1);
        Assert.Equal(1, scene.car.laps);
        scene.car.CP_num = 30;
        scene.Run(1);
        Assert.Equal(2, scene.car.laps);
        Assert.Equal(0, scene.car.CP_num);
        Assert.Equal(1.04f, scene.car.last_timer, 3);
        Assert.Equal(0, scene.car.timer);
        // With timed off, the timer stays at 0 for the next 10 frames.
        scene.car.timed = false;
        scene.Run(10);
        Assert.Equal(0, scene.car.timer);
    }

    [Fact]
    public void R_after_three_seconds_upside_down_lifts_the_car_6_and_levels_it_along_last_forward()
    {
        Scene scene = Settled();
        Transform car = scene.car.transform;
        car.position = new Vector3(0, 0.4f, 0);
        car.rotation = Quaternion.Euler(180, 0, 0);
        // After about 2 seconds upside down, R does nothing, and the position stays at a height of
        // 0.4. After 60 more frames it is past 3 seconds, so R raises the car by 6 and turns it
        // upright, facing last_forward.
        scene.Run(100);
        scene.Run(1, "r");
        Near(new Vector3(0, 0.4f, 0), car.position);
        scene.Run(60);
        scene.Run(1, "r");
        Near(new Vector3(0, 6.4f, 0), car.position);
        Near(Vector3.up, car.up);
        Near(scene.car.last_forward, car.forward);
    }

    [Fact]
    public void T_puts_the_car_10_over_the_ground_under_lastCP_or_at_lastCP_with_no_ground()
    {
        Scene scene = Settled();
        IntoTheAir(scene);
        Near(new Vector3(20, 10, 0), scene.car.transform.position);
        Scene overTheEdge = Settled();
        // A lastCP far outside the ground has nothing below it, so T places the car on lastCP
        // itself.
        overTheEdge.car.lastCP.position = new Vector3(1000, 3, 0);
        IntoTheAir(overTheEdge);
        Near(new Vector3(1000, 3, 0), overTheEdge.car.transform.position);
    }

    [Fact]
    public void While_locked_the_car_stays_at_the_locker_and_the_timer_at_0()
    {
        Scene scene = Settled();
        scene.car.locked = true;
        scene.car.locker.position = new Vector3(2, 1, 3);
        scene.Run(20, "up");
        Near(new Vector3(2, 1, 3), scene.car.transform.position);
        Assert.Equal(0, scene.car.timer);
    }

    [Fact]
    public void C_cycles_four_camera_modes_each_placing_thecam()
    {
        Scene scene = Settled();
        Transform car = scene.car.transform, cam = scene.car.thecam;
        // The camera starts in mode 0, 15 behind the car and 4 up, facing the car. Mode 1 keeps
        // that spot but faces along car.right, mode 2 moves to 30 behind and 7 up, mode 3 moves to
        // 3 ahead, and a fourth press wraps back to mode 0.
        Near(car.position + new Vector3(-15, 4, 0), cam.position);
        Near((car.position - cam.position).normalized, cam.forward);
        scene.Run(1, "c");
        Near(car.position + new Vector3(-15, 4, 0), cam.position);
        Near(car.right, cam.forward);
        scene.Run(1, "c");
        Near(car.position + new Vector3(-30, 7, 0), cam.position);
        scene.Run(1, "c");
        Near(car.position + new Vector3(3, 0, 0), cam.position);
        scene.Run(1, "c");
        Assert.Equal(0, scene.car.cam_type);
        Near(car.position + new Vector3(-15, 4, 0), cam.position);
    }

    [Fact]
    public void The_HUD_shows_speed_progress_lap_and_times_apart_and_the_wrong_way_in_red()
    {
        Scene scene = Settled();
        // With CP_num at 15, progress shows 50%. The lap time of 0.06 is 3 frames, and the
        // wrong-way line is added last in red.
        scene.car.CP_num = 15;
        scene.car.wrongway = true;
        scene.Run(1);
        Assert.Equal(new[] { "0 Km/h", "Progresso = 50%", "LAP 1/3", "LapTime = 0.06", "Checkpoint errado!!!" }, GUI.labels.Select(l => l.text));
        Assert.Equal(Color.red, Label("Checkpoint").color);
        Assert.Equal(Color.white, Label("LAP").color);
        IntoTheAir(scene);
        scene.Run(21);
        Assert.Equal("HangTime = 8", Label("HangTime").text);
        // The HangTime label sits more than 20 pixels below the LapTime label, so the two don't
        // overlap.
        Assert.True(Label("LapTime").position.y < Label("HangTime").position.y - 20);
    }

    [Fact]
    public void The_speed_readout_is_the_body_speed_in_km_h_times_0_7()
    {
        Scene scene = Scene.Build();
        // Without settling, 10 units a second is 36 km/h, and times 0.7 that is 25.2.
        Body(scene).velocity = new Vector3(10, 0, 0);
        scene.Run(1);
        Assert.Equal(25.2f, scene.car.GetComponent<velocity_car>().velocity, 3);
    }

    [Fact]
    public void Wheel_dust_follows_the_speed_while_touching_and_stops_in_the_air()
    {
        Scene scene = Settled();
        ParticleSystem dust = scene.car.rodas[0].GetComponent<sc_suspension>().part;
        float speed() => scene.car.GetComponent<velocity_car>().velocity;
        scene.Run(30, "up");
        Assert.True(speed() < 40);
        // Below a speed of 40, emission scales as speed / 40 × 20; above 40 it is capped at 20.
        Assert.Equal(speed() / 40 * 20, dust.emissionRate, 3);
        Assert.Equal(60, dust.startSize);
        scene.Run(70, "up");
        Assert.True(speed() > 40);
        Assert.Equal(20, dust.emissionRate);
        // T lifts the car on this frame, and the dust reads 0 one frame after the wheels leave the
        // ground.
        scene.Run(1, "t");
        scene.Run(1);
        Assert.Equal(0, dust.emissionRate);
    }
}
