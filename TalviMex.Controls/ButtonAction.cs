/*
 * Callback signature that receives a MenuButtonArgs instance and returns nothing.
 */
namespace TalviMex.Controls
{
    public delegate void ButtonAction(MenuButtonArgs args);
}
