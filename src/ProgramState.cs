namespace ScreenCapture
{
    /// <summary>
    /// What the left mouse button is doing on the overlay; Idle comes first, since the form
    /// paints before any mouse press.
    /// </summary>
    public enum ProgramState
    {
        Idle,       //!< no drag, the drawn box is the selection
        Drawing,    //!< a drag draws a new box
        Moving      //!< a drag moves the selection
    }
}
