namespace LanteMex.Anatomy
{
    // Network codes of anatomy actions (handler SetExplodeSlider).
    public enum AnatomyAction
    {
        Explode = 5700
    }
}
