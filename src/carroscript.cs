/*
 * Drives a rigidbody car from keyboard input and keeps its race state. Each Update reads the speed
 * from the velocity_car component to choose a gear, then walks the wheels in rodas. Wheels whose
 * sc_suspension reports touching add drive force and a share of drag, and steerable ones turn
 * their axle transforms and push a force pair that yaws the body. After the wheels it handles
 * airborne spin, the R and T resets, and locking. LateUpdate then places thecam in one of four
 * views from the pose Update produced, and OnGUI draws speed, checkpoint progress, laps and lap
 * time.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

[Serializable]
public class carroscript : MonoBehaviour
{
    public string carname;
    public Transform tmpobj;
    public Transform[] rodas;
    public Transform[] eixo;
    public Transform[] eixo_inv;
    public float[] roda_f;
    public float f_multiplier;
    public float dragcoef;
    public Transform carrotriger;
    public float def_drag;
    public float def_rot_drag;
    public float dragmin;
    public float reset_cont;
    public bool touched;
    public Transform[] dirs;
    public float rotcoef;
    public float rotcoef2;
    public float maxvel;
    public float rotforce;
    public bool controled;
    public Vector3 last_forward;
    public float Air_rot;
    public Vector3 cam_add_pos;
    public Transform thecam;
    public float magnet_maxpos;
    public float magnet_force;
    public int cam_type;
    public Transform myorigin;
    public int CP_num;
    public int ID;
    public int laps;
    public int lapsmax;
    public float velmag;
    public float cpmax;
    public float hangtime;
    public Transform lastCP;
    public float resetCP_cont;
    public bool wrongway;
    public bool timed;
    public float timer;
    public float last_timer;
    public bool locked;
    public Transform locker;
    public int marcha;
    public float[] marchas;
    public float[] marcha_multi;
    
    public carroscript()
    {
        maxvel = 50f;
        rotforce = 100f;
        Air_rot = 10f;
        laps = 1;
        lapsmax = 3;
        cpmax = 30f;
        last_timer = -1f;
    }

    public virtual void  Start()
    {
    }

    public virtual void  Update()
    {
        if (timed)
            timer += Time.deltaTime;
        // A lap completes when CP_num reaches cpmax (30 by default). The checkpoint count
        // restarts, laps goes up, and the running time is kept in last_timer before the timer
        // restarts.
        if (!(CP_num < cpmax))
        {
            CP_num = 0;
            laps++;
            last_timer = timer;
            timer = 0f;
        }
        velmag = GetComponent<Rigidbody>().velocity.magnitude;
        RaycastHit hit;
        // Moves cam_add_pos toward the velocity by a deltaTime fraction each frame, so sudden
        // speed changes reach the camera offset in LateUpdate gradually.
        cam_add_pos = Vector3.Lerp(cam_add_pos, GetComponent<Rigidbody>().velocity, Time.deltaTime);
        int i = 0;
        Vector3 MoveDir;
        Vector3 AxleDir;
        // Drag is cleared each frame because the wheel loop only adds to it; without the reset it
        // would keep growing across frames.
        GetComponent<Rigidbody>().drag = 0.0f;
        GetComponent<Rigidbody>().angularDrag = 0.0f;
        // MoveDir is the velocity direction in the car's own space; the nose is +x, so its x part
        // is the forward share of the motion, used for drift drag and steering sign.
        MoveDir = transform.InverseTransformPoint(transform.position + GetComponent<Rigidbody>().velocity);
        MoveDir = MoveDir.normalized;
        // Rolling straight lowers the drag factor: with dragmin 0.5, straight motion (x = 1) gives
        // a dragcoef of 0.5 and a fully sideways slide gives 1.
        dragcoef = 1 - Mathf.Abs(MoveDir.x) * dragmin;	
        // Space inverts the factor, so drift drag shrinks with sideways slip instead of growing.
        if (Input.GetKey(KeyCode.Space) && controled)
            dragcoef = 1 - dragcoef;
        // Starts at the top gear and walks down the thresholds. Each threshold the speed is below
        // sets marcha to that index, so the lowest one wins. With marchas {20, 50, 90} and speed
        // 30, i = 1 gives gear 1, and 20 does not lower it. At speed 100 the gear stays 2.
        // marcha_multi needs an entry per gear.
        marcha = marchas.Length - 1;
        i = marchas.Length - 2;
        while (i >= 0)
        {
            if (!(GetComponent<velocity_car>().velocity >= marchas[i]))
                marcha = i;
            i--;
        }
        // Steering strength grows with raw rigidbody speed and is capped at 1. With maxvel 50 and
        // velmag 25 it is 0.5.
        rotcoef2 = velmag / maxvel;
        if (!(rotcoef2 <= 1))
            rotcoef2 = 1f;
        touched = false;
        i = 0;
        float SteerMulti;
        // roda_f, eixo and eixo_inv are indexed with the same i as rodas, so each must be at least
        // as long.
        while (i < rodas.Length)
        {
            if (rodas[i].GetComponent<sc_suspension>().touching)
            {
                // Forward throttle pushes along the wheel's right axis at full strength; a
                // negative axis (reverse or braking) uses half strength.
                if (controled)
                    if (!(Input.GetAxis("Vertical") <= 0))
                        GetComponent<Rigidbody>().AddForce(rodas[i].right * roda_f[i] * Time.deltaTime * Input.GetAxis("Vertical") * f_multiplier * marcha_multi[marcha], ForceMode.Force);
                    else
                        GetComponent<Rigidbody>().AddForce(rodas[i].right * roda_f[i] * Time.deltaTime * Input.GetAxis("Vertical") * 0.5f * f_multiplier * marcha_multi[marcha], ForceMode.Force);
                // Each touching wheel adds 1/rodas.Length of the base drag. With 4 wheels, 2
                // touching, def_drag 2 and dragcoef 0.5, the drag is 0.5.
                GetComponent<Rigidbody>().drag = GetComponent<Rigidbody>().drag + def_drag / rodas.Length * dragcoef;
                GetComponent<Rigidbody>().angularDrag = GetComponent<Rigidbody>().angularDrag + def_rot_drag / rodas.Length * dragcoef;
                touched = true;
            }
            if (rodas[i].GetComponent<sc_suspension>().rotavel)
            {
                if (controled)
                {
                    // Above 0.9 the axle turns toward dirs[0], below -0.9 toward dirs[1], and
                    // strictly between toward dirs[2]. At exactly ±0.9 it is left as is. At 60 fps
                    // the lerp factor is about 0.42 per frame.
                    if (!(Input.GetAxis("Horizontal") <= 0.9f))
                        eixo[i].rotation = Quaternion.Lerp(eixo[i].rotation, dirs[0].rotation, 25 * Time.deltaTime);
                    if (!(Input.GetAxis("Horizontal") >= -0.9f))
                        eixo[i].rotation = Quaternion.Lerp(eixo[i].rotation, dirs[1].rotation, 25 * Time.deltaTime);
                    if (!(Input.GetAxis("Horizontal") <= -0.9f) && !(Input.GetAxis("Horizontal") >= 0.9f))
                        eixo[i].rotation = Quaternion.Lerp(eixo[i].rotation, dirs[2].rotation, 25 * Time.deltaTime);
                }
                if (rodas[i].GetComponent<sc_suspension>().touching)
                {
                    // The axle's up vector in car space; its negated x part, rotcoef, measures how
                    // far the axle is turned.
                    AxleDir = transform.InverseTransformPoint(transform.position + eixo[i].up);
                    AxleDir = AxleDir.normalized;
                    rotcoef = -AxleDir.x;
                    SteerMulti = 1f;
                    if (Input.GetKey(KeyCode.Space) && controled)
                        SteerMulti = 2f;
                    // Equal and opposite forces at eixo and eixo_inv make a turning pair with no
                    // net push. The pair flips when moving backward, so reversing steers the
                    // opposite way.
                    if (!(MoveDir.x <= 0))
                    {
                        GetComponent<Rigidbody>().AddForceAtPosition(transform.forward * rotforce * SteerMulti * Time.deltaTime * rotcoef * rotcoef2, eixo[i].position, ForceMode.Force);
                        GetComponent<Rigidbody>().AddForceAtPosition(-transform.forward * rotforce * SteerMulti * Time.deltaTime * rotcoef * rotcoef2, eixo_inv[i].position, ForceMode.Force);
                    }
                    else
                    {
                        GetComponent<Rigidbody>().AddForceAtPosition(-transform.forward * rotforce * SteerMulti * Time.deltaTime * rotcoef * rotcoef2, eixo[i].position, ForceMode.Force);
                        GetComponent<Rigidbody>().AddForceAtPosition(transform.forward * rotforce * SteerMulti * Time.deltaTime * rotcoef * rotcoef2, eixo_inv[i].position, ForceMode.Force);
                    }
                }
            }
            i++;
        }
        // A touching body trigger replaces the summed wheel drag with the full def_drag and
        // def_rot_drag scaled by dragcoef.
        if (carrotriger.GetComponent<sc_suspension>().touching)
        {
            GetComponent<Rigidbody>().drag = def_drag * dragcoef;
            GetComponent<Rigidbody>().angularDrag = def_rot_drag * dragcoef;
            touched = true;
        }
        // In the air, horizontal input yaws the body. hangtime rises 20 per second, so its label
        // (shown above 5) appears after 0.25 s aloft.
        if (!touched)
        {
            if (controled)
                GetComponent<Rigidbody>().AddTorque(Vector3.up * Air_rot * Time.deltaTime * Input.GetAxis("Horizontal"), ForceMode.Force);
            hangtime += Time.deltaTime * 20;
        }
        else
            hangtime = 0;
        // The heading is saved only while grounded and fairly upright, so the R reset uses the
        // last good direction.
        if (touched)
            if (!(transform.up.y <= 0.4f))
                last_forward = transform.forward;
        // The flip timer runs only while touching with up.y below 0.2, such as on the side or
        // upside down, and stops once it reaches 3 seconds.
        if (touched)
            if (!(reset_cont >= 3))
                if (!(transform.up.y >= 0.2f))
                    reset_cont += Time.deltaTime;
        Vector3 NewPosition;
        Vector3 NewVelocity;
        // After 3 seconds tipped over, R lifts the car 6 units, levels it along the saved heading,
        // and keeps a tenth of its velocities.
        if (!(reset_cont < 3) && Input.GetKeyDown(KeyCode.R) && controled)
        {
            reset_cont = 0;
            resetCP_cont = 0;
            NewPosition = transform.position;
            NewPosition.y += 6;
            transform.position = NewPosition;
            transform.rotation = Quaternion.LookRotation(new Vector3(last_forward.x, 0, last_forward.z), Vector3.up);
            GetComponent<Rigidbody>().velocity = GetComponent<Rigidbody>().velocity * 0.1f;
            GetComponent<Rigidbody>().angularVelocity = GetComponent<Rigidbody>().angularVelocity * 0.1f;
        }
        // T has a 2-second cooldown counted from the last checkpoint reset.
        if (!(resetCP_cont >= 2))
            resetCP_cont += Time.deltaTime;
        if (!(resetCP_cont < 2) && Input.GetKeyDown(KeyCode.T) && controled)
        {
            reset_cont = 0;
            resetCP_cont = 0;
            transform.position = lastCP.position;
            transform.rotation = lastCP.rotation;
            wrongway = false;
            // Casts down up to 1000 units against layer mask 1. A hit places the car 10 units
            // above the ground under the checkpoint.
            if (Physics.Raycast(lastCP.position, Vector3.down, out hit, 1000, 1))
            {
                transform.position = hit.point;
                NewPosition = transform.position;
                NewPosition.y += 10f;
                transform.position = NewPosition;
                transform.rotation = lastCP.rotation;
            }
            else
            {
                transform.position = lastCP.position;
                transform.rotation = lastCP.rotation;
            }
            GetComponent<Rigidbody>().velocity = GetComponent<Rigidbody>().velocity * 0.1f;
            GetComponent<Rigidbody>().angularVelocity = GetComponent<Rigidbody>().angularVelocity * 0.1f;
        }
        // Runs after the resets, so it overrides them. The car is pinned to the locker in x and z
        // and given its rotation, horizontal velocity is removed while vertical is kept, and the
        // lap timer is held at zero.
        if (locked)
        {
            NewPosition = transform.position;
            NewPosition.x = locker.position.x;
            NewPosition.z = locker.position.z;
            transform.position = NewPosition;
            NewVelocity = GetComponent<Rigidbody>().velocity;
            NewVelocity.x = 0;
            NewVelocity.z = 0;
            GetComponent<Rigidbody>().velocity = NewVelocity;
            transform.rotation = locker.rotation;
            timer = 0f;
        }
    }

    public virtual void  LateUpdate()
    {
        if (thecam != null)
        {
            // C cycles cam_type 0, 1, 2, 3 and back to 0.
            if (controled && Input.GetKeyDown(KeyCode.C))
            {
                cam_type++;
                if (cam_type > 3)
                    cam_type = 0;
            }
            Vector3 CamOffset = default(Vector3);
            if (cam_type == 0)
            {
                // The nose points along +x, so subtracting the right axis puts the camera behind
                // the car. Only this view flattens the offset's height and aims the camera at the
                // car.
                CamOffset = transform.right * 15f;
                CamOffset.y = CamOffset.y * 0.7f;
                thecam.position = transform.position - CamOffset + Vector3.up * 4 - cam_add_pos * 0.1f;
                thecam.LookAt(transform.position);
            }
            if (cam_type == 1)
            {
                CamOffset = transform.right * 15f;
                thecam.position = transform.position - CamOffset + Vector3.up * 4 - cam_add_pos * 0.1f;
                thecam.rotation = transform.rotation;
                // The camera copies the car's rotation, then turns 90° about up so it looks along
                // the nose.
                thecam.Rotate(Vector3.up * 90);
            }
            if (cam_type == 2)
            {
                CamOffset = transform.right * 30;
                thecam.position = transform.position - CamOffset + Vector3.up * 7 - cam_add_pos * 0.2f;
                thecam.rotation = transform.rotation;
                thecam.Rotate(Vector3.up * 90);
            }
            if (cam_type == 3)
            {
                // CamOffset is still zero here, so this view sits 3 units along the car's right axis.
                thecam.position = transform.position - CamOffset + transform.right * 3;
                thecam.rotation = transform.rotation;
                thecam.Rotate(Vector3.up * 90);
            }
        }
    }

    public virtual void  OnGUI()
    {
        GUI.color = Color.white;
        GUI.Label(new Rect(10, Screen.height - 30, 200, 20), (int) GetComponent<velocity_car>().velocity + " Km/h");
        // cpmax is a float, so the division is not truncated. 12 of 30 checkpoints shows 40%.
        GUI.Label(new Rect(10, Screen.height - 55, 200, 20), "Progresso = " + (int) (100 * (CP_num / cpmax)) + "%");
        // Labels stack upward from the bottom edge in 25-pixel steps.
        GUI.Label(new Rect(10, Screen.height - 80, 200, 20), "LAP " + laps + "/" + lapsmax);
        if (!(hangtime <= 5))
        {
            GUI.Label(new Rect(10, Screen.height - 105, 200, 20), "HangTime = " + (int)hangtime);
        }
        GUI.Label(new Rect(10, Screen.height - 130, 200, 20), "LapTime = " + timer.ToString("F2"));
        if (wrongway)
        {
            GUI.color = Color.red;
            GUI.Label(new Rect(Screen.width / 2 - 70, 20, 200, 20), "Checkpoint errado!!!");
        }
    }
}
