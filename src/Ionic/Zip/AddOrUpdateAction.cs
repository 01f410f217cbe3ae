/*
 * Chooses whether adding may replace an existing entry or only add.
 */
namespace Ionic.Zip
{
    internal enum AddOrUpdateAction
    {
        AddOnly,
        AddOrUpdate,
    }
}
