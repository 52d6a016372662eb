using UnityEngine;

/// <summary>
/// Pools of the map and carry effects; each take reuses the next object of its pool in turn.
/// </summary>
public class Groups : MonoBehaviour
{
    public GameObject[] MapEffects;
    public GameObject[] CarryEffects;
    private int map_effect_index, carry_effect_index;

    public void TakeMapEffect(Vector3 pos)
    {
        take(MapEffects, ref map_effect_index, pos);
    }

    public void TakeCarryEffect(Vector3 pos)
    {
        take(CarryEffects, ref carry_effect_index, pos);
    }

    /// <summary>
    /// Deactivating and activating again starts the effect over at its new place.
    /// </summary>
    private void take(GameObject[] pool, ref int index, Vector3 pos)
    {
        GameObject effect = pool[index];
        index = (index + 1) % pool.Length;
        effect.SetActive(false);
        effect.transform.position = pos;
        effect.SetActive(true);
    }
}
