namespace LanteMex.Tools
{
    /// <summary>
    /// A tool that is switched on and off.
    /// </summary>
    public interface IActivateable
    {
        bool IsActivated { get; }
        void Activate();
        void Deactivate();
    }
}
