using System;

namespace ExportEvents
{
    /// <summary>
    /// Arguments of the export progress event; made with the control being exported, or null.
    /// </summary>
    public class exportControlEventArgs : EventArgs
    {
        private readonly object control;

        public exportControlEventArgs(object control)
        {
            this.control = control;
        }
    }

    public delegate void exportControlEventHandler(object sender, exportControlEventArgs e);
}
