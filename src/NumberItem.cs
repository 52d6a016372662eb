using UnityEngine;

/// <summary>
/// One cell of the board. Num 0 is an empty cell; the neighbours and the four bars are set in
/// the scene, and a neighbour is null at the edge.
/// </summary>
public class NumberItem : MonoBehaviour
{
    public NumberItem UpNum, DownNum, LeftNum, RightNum;
    public Transform UpObsScale, DownObsScale, LeftObsScale, RightObsScale; //四边的障碍条，x缩放为1时显示
    public bool IsConstraintScale; //为真时缩放跟随ScaleAnimConstraint
    private int num;
    private Transform scale_anim_constraint;

    /// <summary>
    /// Setting the digit also shows its sprite.
    /// </summary>
    public int Num
    {
        get { return num; }
        set
        {
            num = value;
            GetComponent<SpriteRenderer>().sprite = AssetsInitializer.Numbers[value];
        }
    }

    private void Awake()
    {
        scale_anim_constraint = GameObject.Find("ScaleAnimConstraint").transform;
    }

    private void Update()
    {
        if (IsConstraintScale)
            transform.localScale = scale_anim_constraint.localScale;
    }

    public Vector3 GetPos()
    {
        return transform.position;
    }

    public Material GetMat()
    {
        return GetComponent<SpriteRenderer>().material;
    }

    public void SetMaterial(Material material)
    {
        GetComponent<SpriteRenderer>().material = material;
    }

    public NumberItem GetNeighborByDir(SwipeDirection dir)
    {
        switch (dir)
        {
            case SwipeDirection.Up:
                return UpNum;
            case SwipeDirection.Down:
                return DownNum;
            case SwipeDirection.Left:
                return LeftNum;
            case SwipeDirection.Right:
                return RightNum;
            default:
                return null;
        }
    }
}
