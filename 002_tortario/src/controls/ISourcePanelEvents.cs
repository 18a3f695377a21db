namespace tortario.controls
{
    public delegate void SourceChangedHandler(object sender, SourceChangedEventArgs e);

    /// <summary>
    /// The source panels shown in MeshTabPanel report name and thumbnail changes through this.
    /// </summary>
    public interface ISourcePanelEvents
    {
        event SourceChangedHandler SourceChanged;
        void RaiseSourceChange(SourceEventState state);
    }
}
