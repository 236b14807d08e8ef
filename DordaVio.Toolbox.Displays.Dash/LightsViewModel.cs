using DordaVio.Toolset.Metadata.Raltafen.Icd.Controls.Blobs;

namespace DordaVio.Toolbox.Displays.Dash
{
    /// <summary>
    /// Supports configuration and use of the Dash display's 'lights' page.
    /// </summary>
    public class LightsViewModel
    {
        /// <summary>
        /// One collection for the view model's lifetime. Configure refills it in place, so bindings
        /// to Lights and Items stay valid.
        /// </summary>
        private readonly LightChannelCollection m_lights = new LightChannelCollection();

        internal LightsViewModel()
        {
        }

        /// <summary>
        /// Gets a <see cref="LightChannelCollection"/> containing the collection of <see cref="LightChannel"/>
        /// objects.
        /// </summary>
        public LightChannelCollection Lights
        {
            get { return m_lights; }
        }
    }
}
