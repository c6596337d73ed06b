namespace PriroLio.Tests;

[Collection("app")]
public class WindowTests(AppFixture app)
{
    private FrmTaskManager Open(params string[] args) => app.Ui(() =>
    {
        var form = new FrmTaskManager(args);
        form.Show();
        return form;
    });

    [Fact]
    public void Normal_switch_shows_the_window_and_its_status()
    {
        var form = Open("/normal");
        AppFixture.WaitFor(() => app.Ui(() => app.Find<Label>(form, "serviceStatusLabel").Text) == "Servicio en ejecucion.");
        Assert.True(app.Ui(() => form.Visible && form.WindowState == FormWindowState.Normal && form.ShowInTaskbar));
        app.Ui(() => form.Dispose());
    }
}
