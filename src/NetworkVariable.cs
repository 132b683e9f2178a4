// Network codes sent as ushort.
public enum NetworkVariable
{
    Shader = 8900
}
