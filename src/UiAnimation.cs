using UnityEngine;

/// <summary>
/// Needs an Animator on the same object with a bool parameter "On"; Toggle works only after Start.
/// </summary>
public class UiAnimation : MonoBehaviour
{
    Animator anim;
    // Start is called before the first frame update
    void Start()
    {
        anim = GetComponent<Animator>();  
    }

    public void Toggle(bool value)
    {
        anim.SetBool("On", value);
    }
}
