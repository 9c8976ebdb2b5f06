/*
 * Holds one widget command as a plain pair of name and value strings; SettingsManager fills these
 * from config maps, using the map key as the name.
 */
namespace cutsceneFrameCapture
{
    using LORVIVIO.Base.Configuration;

    public class WidgetCmd
    {
        private string m_WidgetName;
        public string WidgetName
        {
            get { return this.m_WidgetName; }
            set { this.m_WidgetName = value; }
        }

        private string m_WidgetValue;
        public string WidgetValue
        {
            get { return this.m_WidgetValue; }
            set { this.m_WidgetValue = value; }
        }
    }
}
