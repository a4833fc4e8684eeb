/*
 * Generic is the first, zero-valued member of both enums, and so is each enum's default.
 */
namespace TalnoMex.iHunter.Plugins
{
    public enum Platform
    {
        Generic,
        Windows,
        Linux,
        MacOS
    }
    public enum Architecture
    {
        Generic,
        X86,
        X64
    }
}
