namespace LanteMex.Anatomy
{
    // Network codes of the part tools; each is AllStateactions' handler index × 100.
    public enum PartToolsEnum
    {
        HideUnHideComparePart = 4300,
        IsolateParts = 4400,
        FadeAllOtherParts = 4500,
        FadeRestParts = 4600,
        DeSelectPartForAll = 6400
    }
}
