namespace GARLEZO.Renders.Services.Extends
{
    using GARLEZO.Renders.Models.Optionals;
    using System;

    /// <summary>
    /// Event data for a line change; the three values are set by the raiser and this class adds no
    /// rule between them.
    /// </summary>
    public class LineChangeEventArg : EventArgs
    {
        public LineCate OldLineCate { get; set; }
        
        public LineCate NewLineCate { get; set; }

        public LineCate SelectedLineCate { get; set; }

    }
}
