/*
 * Declares StringEx as an internal class with no members.
 */
namespace CybeTia.Utility
{
    class StringEx
    {
    }
}
