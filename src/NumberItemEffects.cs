using DG.Tweening;
using UnityEngine;

/// <summary>
/// The moving digit of Normal mode: shown over the board while a digit slides or merges; the
/// caller hides it in the callback.
/// </summary>
public class NumberItemEffects : MonoBehaviour
{
    private SpriteRenderer sprite_renderer;

    public void Initialization()
    {
        sprite_renderer = GetComponent<SpriteRenderer>();
        gameObject.SetActive(false);
    }

    public void Show(int num, Vector3 from, Vector3 to, Material material, TweenCallback callback)
    {
        show(num, from, material);
        transform.DOMove(to, 0.2f).OnComplete(callback);
    }

    /// <summary>
    /// Like Show, then shrinks into the digit it merges with.
    /// </summary>
    public void ShowAdd(int num, Vector3 from, Vector3 to, Material material, TweenCallback callback)
    {
        show(num, from, material);
        transform.DOMove(to, 0.2f).OnComplete(() =>
        {
            transform.DOScale(0, 0.15f).OnComplete(callback);
        });
    }

    private void show(int num, Vector3 from, Material material)
    {
        sprite_renderer.sprite = AssetsInitializer.Numbers[num];
        sprite_renderer.material = material;
        transform.position = from;
        transform.localScale = new Vector3(1, 1, 1);
        gameObject.SetActive(true);
    }
}
