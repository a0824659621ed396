/*
 * Base item contract with a read-only string StorageId, which the Created, Updated and Deleted
 * interfaces extend.
 */
namespace Resto.Front.Api.Plugins.Common.Storage.Interfaces
{
    public interface IStorageItem
    {
        string StorageId { get; }
    }
}
