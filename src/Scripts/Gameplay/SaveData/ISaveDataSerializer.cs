/*
 * Loads save data by type and saves a save data object.
 */
namespace SaveData
{
    public interface ISaveDataSerializer
    {
        ISaveData LoadType(System.Type dataType);

        void SaveType(ISaveData data);
    }
}
