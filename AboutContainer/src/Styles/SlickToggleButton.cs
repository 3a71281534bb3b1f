namespace AboutContainer.Styles
{
    /// <summary>
    /// The title-bar button of the containers: AboutWpf's SlickToggleButton (look and the text
    /// CornerRadius included) under the name the container windows use.
    /// </summary>
    public class SlickToggleButton : AboutWpf.Styles.SlickToggleButton
    {
    }
}
