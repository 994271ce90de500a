using Xamarin.Forms;

namespace DrabeTor.UI.Controls
{
    /// <summary>
    /// The player's seek bar: a Slider whose drag start and end the player page follows.
    /// </summary>
    public class PlaySlider : Slider
    {
    }
}
