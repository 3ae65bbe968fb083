/*
 * The launcher's start: PrepararLog runs first, the runtime check is logged, and the window with
 * the brand image is shown; its Shown event reports success, and any failure goes to Falha.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

[assembly: InternalsVisibleTo("Launcher.Tests")]

static class Programa
{
    [STAThread]
    static void Main()
    {
        try
        {
            Inicializacao.PrepararLog();
            // This launcher starts no native program here, so the result does not stop start-up.
            Inicializacao.Log("VisualCpp=" + Inicializacao.VisualCppDisponivel());
            Form janela = new Form { Text = "LanveLia", BackgroundImage = Marca.Imagem };
            janela.Shown += delegate { Inicializacao.Pronto(); };
            Application.Run(janela);
        }
        catch (Exception erro) { Inicializacao.Falha(erro); }
    }
}
