/*
 * Chooses between not queueing, dropping the oldest entry, or dropping the current one.
 */
namespace Lorvedor.JalveTia.C
{
    public enum QueueMode
    {
        DoNotQueue = 0,
        DropOldest = 1,
        DropCurrent = 2
    }
}
