namespace LanteMex
{
    /// <summary>
    /// The platform a build is made for. Names are matched as text against the server's
    /// "product_type" setting and sent with the analytics.
    /// </summary>
    public enum ProductType
    {
        windows,
        mac,
        android,
        ios,
        webgl,
        vr_windows,
        vr_android,
        vr_webgl
    }
}
