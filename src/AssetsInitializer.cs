/*
 * Loads shared number sprites, materials and a number-effects prefab from Resources into static
 * fields so other scripts can read them without their own references. Awake keeps this object
 * alive across scene loads, creates the persistent-data holder, then starts a coroutine that loads
 * everything at once, waits half a second and logs the elapsed real time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class AssetsInitializer : MonoBehaviour
{
    public static Sprite[] Numbers;
    public static Material Move_4, Move_3, Move_2, Move_1, Move_0;
    public static Material MapMat;
    public static Material[] AllGameRuntimeMat;
    public static LoadPersistentData PersistentData;
    public static GameObject NumberEffects;


    void Awake()
    {
        // Keeps the owner of these statics and its coroutine alive through scene changes.
        DontDestroyOnLoad(this);

        PersistentData = new LoadPersistentData();

        StartCoroutine(
            load("Numbers")
            );
    }

    IEnumerator load(string name)
    {
        float start_time = Time.realtimeSinceStartup;
        Numbers = Resources.LoadAll<Sprite>("Numbers");
        Move_0 = Resources.Load<Material>("Material/Num");
        Move_1 = Resources.Load<Material>("Material/Num_1");
        Move_2 = Resources.Load<Material>("Material/Num_2");
        Move_3 = Resources.Load<Material>("Material/Num_3");
        Move_4 = Resources.Load<Material>("Material/Num_4");
        MapMat = Resources.Load<Material>("Material/Map");

        // Loads every material under the Material folder, including those already assigned above.
        AllGameRuntimeMat = Resources.LoadAll<Material>("Material");

        NumberEffects = Resources.Load<GameObject>("NumEffects");
        yield return new WaitForSeconds(0.5f);
        // The logged time includes the 0.5 second wait, so it is never below 0.5.
        Debug.Log(Time.realtimeSinceStartup - start_time);
    }


}
