/*
 * Empty base class from which the file storage option types derive.
 */
namespace Resto.Front.Api.Plugins.Common.Storage.Models
{
    public class StorageOptions
    {
    }
}
