/*
 * Handler signature receiving a translatable region and a perform flag.
 */
namespace TalviMex.Controls
{
    public delegate void ValueLanguageChanged(RegionTranslatable sender, bool perform);
}
