// Stand-in for BoltRuntimeSettings (Photon Bolt networking plug-in): plain replacement, the plug-in's
// settings; keeps what is set on it (the Photon cloud region index starts at 0).
public class BoltRuntimeSettings
{
    static BoltRuntimeSettings s_Instance;

    public static BoltRuntimeSettings instance
    {
        get
        {
            if (s_Instance == null)
                s_Instance = new BoltRuntimeSettings();
            return s_Instance;
        }
    }

    public int photonCloudRegionIndex;
}
