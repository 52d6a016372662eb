using UnityEngine;

/// <summary>
/// The three level maps, numbered from 1 as CameraSize numbers them, each with the object that
/// holds its cells.
/// </summary>
public class Maps : MonoBehaviour
{
    public GameObject[] MapObjects; //关卡地图，下标0为第1关
    public Transform[] MapNums; //各地图中NumberItem的父级

    public GameObject GetMap(int index)
    {
        return MapObjects[index - 1];
    }

    public Transform GetMapNums(int index)
    {
        return MapNums[index - 1];
    }
}
