/*
 * Scale choices: manual, page width, content width or full page.
 */
namespace TalviMex.Controls
{
    public enum ScaleMode {
        Manual,
        PageWidth,
        ContentWidth,
        FullPage
    }
}
