namespace UI
{
    public static class Constants
    {
    }
}
