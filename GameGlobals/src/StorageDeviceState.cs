/*
 * Lists four named values for the state of a storage device.
 */
namespace GameGlobals
{
    public enum StorageDeviceState
    {
        NoSelection,
        DoNotSave,
        Selected,
        Retry
    }
}
