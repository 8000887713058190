namespace Balancity
{
    /// <summary>
    /// The HUD's main buttons (their clicks are bound in the scene); the singleton lets game over
    /// remove them.
    /// </summary>
    public class HudMainButtons : MonoSingleton<HudMainButtons>
    {
    }
}
