using Newtonsoft.Json.Linq;
using PriroLio.Models;

namespace PriroLio.Tests;

[Collection("app")]
public class ServiceTabTests(AppFixture app)
{
    [Fact]
    public void Status_label_fills_from_the_service()
    {
        var form = app.Form;
        AppFixture.WaitFor(() => app.Ui(() => app.Find<Label>(form, "serviceStatusLabel").Text) == "Servicio en ejecucion.");
    }

    [Fact]
    public void Count_label_follows_the_log_box_and_Limpiar_zeroes_both()
    {
        var form = app.Form;
        Serilog.Log.Information("linea de prueba");
        AppFixture.WaitFor(() => app.Ui(() => app.Find<Label>(form, "logCountLabel").Text) == app.Ui(() => (Program._richTextBox.Lines.Length - 1).ToString("N0")) 
            && app.Ui(() => Program._richTextBox.Lines.Length) > 1);
        app.Click(form, "logClearButton");
        Assert.Equal("", app.Ui(() => Program._richTextBox.Text));
        Assert.Equal("0", app.Ui(() => app.Find<Label>(form, "logCountLabel").Text));
    }
}
