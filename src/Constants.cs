public static class Constants
{
    // this build plays offline: it follows ServerRequest.isOfflinePlay
    public static bool IS_OFFLINE_BUILD
    {
        get { return ServerRequest.isOfflinePlay; }
    }
}
