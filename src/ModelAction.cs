// Network codes of model-side actions, passed as int.
public static class ModelAction
{
    public const int URL_CHANGED = 4200;
}
