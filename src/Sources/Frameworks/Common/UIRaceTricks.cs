// Трюки гонки на экране: длительные (занос, слипстрим) идут, пока длятся, и обновляют своё значение
public static class UIRaceTricks
{
    public static bool IsLongTrickType(TrickDetector.TrickType trickType)
    {
        return trickType == TrickDetector.TrickType.Drift || trickType == TrickDetector.TrickType.SlipStream;
    }
}
