/*
 * Tests the launcher's start-up helpers both in-process and by running the built launcher under
 * mono as a child process. In-process tests point the static Inicializacao.LogPath and the
 * LANVELIA_READY_FILE variable at a fresh temp folder. Process tests pass a data folder through
 * XDG_DATA_HOME and a ready-file path, then read the files the child wrote.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

public class LauncherTests
{
    static string Pasta()
    {
        // A Guid-named folder keeps each test's files apart.
        string pasta = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        Directory.CreateDirectory(pasta);
        return pasta;
    }
    /// <summary>
    /// Returning "" for a missing file lets assertions compare text instead of throwing.
    /// </summary>
    static string Ler(string arquivo) { return File.Exists(arquivo) ? File.ReadAllText(arquivo) : ""; }

    // Starts Launcher.exe the way its parent does, with the log under dados.
    static Process Iniciar(string dados, string pronto)
    {
        // Quoting keeps an assembly path with spaces as one argument.
        ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + typeof(Inicializacao).Assembly.Location + "\"") { UseShellExecute = false };
        info.EnvironmentVariables["XDG_DATA_HOME"] = dados;
        info.EnvironmentVariables["LANVELIA_READY_FILE"] = pronto;
        return Process.Start(info);
    }

    [Fact]
    public void LogEngoleErrosDeEscrita()
    {
        // The "nao-existe" folder is never created, so the write must fail, and the test passes
        // only if Log does not throw.
        Inicializacao.LogPath = Path.Combine(Pasta(), "nao-existe", "log.txt");
        Inicializacao.Log("teste");
        Assert.False(File.Exists(Inicializacao.LogPath));
    }

    [Fact]
    public void ProntoAvisaOuRegistraOErroELimpaAVariavel()
    {
        string pasta = Pasta(), pronto = Path.Combine(pasta, "pronto");
        Inicializacao.LogPath = Path.Combine(pasta, "log.txt");
        Environment.SetEnvironmentVariable("LANVELIA_READY_FILE", pronto);
        Inicializacao.Pronto();
        Assert.Equal("ready", Ler(pronto));
        Assert.Null(Environment.GetEnvironmentVariable("LANVELIA_READY_FILE"));
        // This second target sits in a missing folder, so the exception name is expected in the
        // log.
        Environment.SetEnvironmentVariable("LANVELIA_READY_FILE", Path.Combine(pasta, "nao-existe", "pronto"));
        Inicializacao.Pronto();
        Assert.Contains("DirectoryNotFoundException", Ler(Inicializacao.LogPath));
        Assert.Null(Environment.GetEnvironmentVariable("LANVELIA_READY_FILE"));
    }

    [Fact]
    public void InicioMostraAJanelaEAvisaPronto()
    {
        string dados = Pasta(), pronto = Path.Combine(dados, "pronto");
        using (Process launcher = Iniciar(dados, pronto))
        {
            // Polls up to 300 times at 100 ms, about 30 seconds, then kills the launcher, since
            // its window stays open.
            for (int i = 0; i < 300 && Ler(pronto) != "ready"; i++) Thread.Sleep(100);
            launcher.Kill();
        }
        Assert.Equal("ready", Ler(pronto));
        string log = Ler(Directory.GetFiles(Path.Combine(dados, "LanveLia", "Diagnosticos"))[0]);
        Assert.Contains("Versao=", log);
        Assert.Contains("VisualCpp=False", log);
        Assert.Contains("Janela do launcher exibida.", log);
    }

    [Fact]
    public void FalhaNoInicioEscreveOArquivoDeErro()
    {
        string pasta = Pasta(), dados = Path.Combine(pasta, "arquivo"), pronto = Path.Combine(pasta, "pronto");
        // A plain file where the data folder should be makes start-up fail, which should give exit
        // code 1 and a pronto.error file naming that path.
        File.WriteAllText(dados, "");
        using (Process launcher = Iniciar(dados, pronto))
        {
            Assert.True(launcher.WaitForExit(30000));
            Assert.Equal(1, launcher.ExitCode);
        }
        Assert.Contains(dados, Ler(pronto + ".error"));
        Assert.False(File.Exists(pronto));
    }
}
