/*
 * Sets up start-up diagnostics for the launcher and reports how start-up ended. PrepararLog must
 * run first, because it sets LogPath and every later Log call appends to that file. Pronto and
 * Falha report success or failure to the process that set the environment variable. If that
 * variable is absent, or the error file can't be written, Falha shows a message box instead.
 * VisualCppDisponivel checks the runtime DLLs, and Marca loads the embedded image once.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

static class Marca
{
    /// <summary>
    /// The stream and the decoded image are disposed on return, so the data is copied into a new
    /// Bitmap that stays usable afterwards.
    /// </summary>
    static Image Carregar()
    {
        using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("marca.png"))
        using (Image original = Image.FromStream(stream))
            return new Bitmap(original);
    }
    internal static readonly Image Imagem = Carregar();
}

static class Inicializacao
{
    [DllImport("kernel32.dll", SetLastError=true, CharSet=CharSet.Unicode)]
    static extern IntPtr LoadLibrary(string path);
    [DllImport("kernel32.dll")]
    static extern bool FreeLibrary(IntPtr module);
    internal static string LogPath;
    internal static void PrepararLog()
    {
        string local = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "LanveLia", "Diagnosticos");
        Directory.CreateDirectory(local);
        // Adding the process id keeps two launchers started in the same second from sharing one
        // log file.
        LogPath = Path.Combine(local, "launcher-" + DateTime.Now.ToString("yyyyMMdd-HHmmss") + "-" + Process.GetCurrentProcess().Id + ".txt");
        Log("Versao=" + Assembly.GetExecutingAssembly().GetName().Version);
        Log("Inicio. Sistema=" + Environment.OSVersion + "; SO64=" + Environment.Is64BitOperatingSystem + "; processo64=" + Environment.Is64BitProcess + "; CLR=" + Environment.Version);
    }
    internal static void Log(string text)
    {
        // Write errors are swallowed, so logging can never stop start-up itself.
        try { File.AppendAllText(LogPath, DateTime.Now.ToString("O") + " " + text + Environment.NewLine); }
        catch (Exception) {}
    }
    internal static void Pronto()
    {
        Log("Janela do launcher exibida.");
        string arquivo = Environment.GetEnvironmentVariable("LANVELIA_READY_FILE");
        if (string.IsNullOrEmpty(arquivo)) return;
        try { File.WriteAllText(arquivo, "ready"); }
        catch (Exception erro) { Log(erro.ToString()); }
        // Evita propagar o sinal para programas nativos iniciados pelo launcher.
        Environment.SetEnvironmentVariable("LANVELIA_READY_FILE", null);
    }
    internal static void Falha(Exception error)
    {
        Environment.ExitCode = 1;
        Log(error.ToString());
        // On failure the signal goes to the same path with ".error" appended, holding the root
        // message and the log location.
        string arquivo = Environment.GetEnvironmentVariable("LANVELIA_READY_FILE");
        if (!string.IsNullOrEmpty(arquivo))
        {
            try
            {
                File.WriteAllText(arquivo + ".error", error.GetBaseException().Message + "\r\n\r\nRelatorio: " + LogPath);
                // Returning here skips the message box; if the write throws, control falls through
                // and the user sees the error instead.
                return;
            }
            catch (Exception) {}
        }
        MessageBox.Show("O LanveLia nao conseguiu continuar.\r\n\r\n" + error.GetBaseException().Message + "\r\n\r\nEnvie este relatorio ao suporte:\r\n" + LogPath, "LanveLia");
    }
    internal static bool VisualCppDisponivel()
    {
        string windows = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
        // A 32-bit process on 64-bit Windows must load its DLLs from SysWOW64, not System32.
        string system32 = Path.Combine(windows, Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess ? "SysWOW64" : "System32");
        string[] bibliotecas = new string[] { "msvcr110.dll", "msvcp110.dll" };
        foreach (string nome in bibliotecas)
        {
            string caminho = Path.Combine(system32, nome);
            if (!File.Exists(caminho)) return false;
            // A file that exists may still fail to load, so each library is actually loaded and
            // then freed at once.
            IntPtr modulo = LoadLibrary(caminho);
            if (modulo == IntPtr.Zero) return false;
            FreeLibrary(modulo);
        }
        return true;
    }
}
