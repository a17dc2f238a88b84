/*
 * Contract to attach, detach or restart a translatable region, the restart taking a hint flag.
 */
namespace TalviMex.Controls
{
    public interface ITranslationNotification {
        void Restart(RegionTranslatable region, bool restartHint);

        void DetachEvent(RegionTranslatable region);

        void AttachEvent(RegionTranslatable region);
    }
}
