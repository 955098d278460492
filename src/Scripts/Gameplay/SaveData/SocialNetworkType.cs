namespace SaveData
{
    public enum SocialNetworkType
    {
        None,
        Dummy,
        GooglePlayServices,
        Facebook
    }
}
