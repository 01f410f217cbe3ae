/*
 * Default and Never both equal zero; AsNecessary is one, Always two.
 */
namespace Ionic.Zip
{
    public enum ZipOption
    {
        Default = 0x0,

        AsNecessary = 0x1,

        Never = 0x0,

        Always = 0x2,
    }
}
