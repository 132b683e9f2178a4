using System;

// The asset-management service's client: its session tells when a user token is set or removed.
public class AssetsAPIManager
{
    public static AssetsAPIManager Instance { get; } = new AssetsAPIManager();

    public SessionAPI _SessionAPI = new SessionAPI();

    public class SessionAPI
    {
        public Action OnNewTokenSet;
        public Action OnTokenRemoved;
    }
}
