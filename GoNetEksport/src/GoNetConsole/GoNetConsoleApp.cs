/*
 * Runs a console program: Env reads the command-line switches, ConsoleLogger prints and counts log
 * lines, and GoNetConsoleApp.Run calls the overridable On* steps in a fixed order. The steps share
 * Env, L and the database GDB. The logger's error and warning counts, not the steps' return
 * values, decide the exit code. BeginLock and EndLock wrap a named mutex so that runs with the
 * same type name and id do not overlap.
 */
using System;
using System.Threading;
using ZalleVia;
using ZalleVia.Interfaces;

namespace GoNetConsole
{
    /// <summary>
    /// Command-line switches "-name=value" (or "-name" alone, read as "").
    /// </summary>
    public class Env
    {
        private readonly string[] args;

        public Env(string[] args)
        {
            // A null array is kept as empty, so every lookup then falls back to its default.
            this.args = args ?? [];
        }

        public string WartoscPrzelacznika(string name, string def)
        {
            foreach (string arg in args)
            {
                // Leading '-' and '/' are both stripped, so "/name=x" and "--name=x" match like
                // "-name=x"; the first matching argument wins.
                string a = arg.TrimStart('-', '/');
                int i = a.IndexOf('=');
                if ((i < 0 ? a : a[..i]).Equals(name, StringComparison.OrdinalIgnoreCase))
                {
                    // A bare switch gives "" rather than def, so callers pass null as def to tell
                    // a present flag from an absent one, as Run does for -test and -?.
                    return i < 0 ? "" : a[(i + 1)..];
                }
            }
            return def;
        }
    }

    /// <summary>
    /// Writes log lines at or above its level (Consts.LogLevel) to the console and counts errors and
    /// warnings for the exit code.
    /// </summary>
    public class ConsoleLogger : ILogger
    {
        public int Level { get; set; } = Consts.LogLevel.Info;
        public int Errors { get; private set; }
        public int Warnings { get; private set; }

        private void Write(int level, string prefix, string message)
        {
            if (level >= Level)
            {
                Console.WriteLine($"{DateTime.Now:HH:mm:ss} {prefix}{message}");
            }
        }

        public void Debug(string message) => Write(Consts.LogLevel.Debug, "[D] ", message);
        public void Info(string message) => Write(Consts.LogLevel.Info, "", message);
        /// <summary>
        /// Warnings and errors are counted even when Level hides their line, so the exit code
        /// reflects them at any log level.
        /// </summary>
        public void Warning(string message) { Warnings++; Write(Consts.LogLevel.Warning, "[W] ", message); }
        public void Error(string message) { Errors++; Write(Consts.LogLevel.Error, "[E] ", message); }
    }

    /// <summary>
    /// Life cycle of a console program: OnHelp for -?, else OnCheckArgs, OnStart (connects GDB from
    /// -dbhost/-dbpath/-dbuser/-dbpass), OnExecute (OnTest under -test) and OnStop. The exit code is
    /// Consts.ExitCodes: an error logged gives ExitCodeError, a warning ExitCodeWarning, help
    /// ExitCodeTerminated.
    /// </summary>
    public abstract class GoNetConsoleApp
    {
        public Env Env { get; private set; } = new Env([]);
        public ConsoleLogger L { get; private set; } = new ConsoleLogger();
        public GoNetDb GDB { get; private set; }
        public GoNetDb DB => GDB;
        public bool TestMode { get; private set; }
        private Mutex blokada;

        public int Run(string[] args)
        {
            Env = new Env(args);
            // An absent -loglevel reaches ToIntDef as "", with Info as the fallback passed in.
            L = new ConsoleLogger { Level = Env.WartoscPrzelacznika(Consts.CmdLineArgs.LOGLEVEL, "").ToIntDef(Consts.LogLevel.Info) };
            TestMode = Env.WartoscPrzelacznika(Consts.CmdLineArgs.TEST, null) != null;
            // Help is checked before OnCheckArgs, so it works without a database switch and skips
            // every other step.
            if (Env.WartoscPrzelacznika("?", null) != null || Env.WartoscPrzelacznika("help", null) != null)
            {
                OnHelp();
                return Consts.ExitCodes.ExitCodeTerminated;
            }
            if (OnCheckArgs())
            {
                try
                {
                    if (OnStart())
                    {
                        if (TestMode)
                        {
                            OnTest();
                        }
                        else
                        {
                            OnExecute();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Only the message is logged, but logging it as an error makes the exit code
                    // ExitCodeError.
                    L.Error(ex.Message);
                }
                finally
                {
                    // OnStop also runs after a false OnStart or an exception, so it disconnects
                    // whatever OnStart created; GDB?. covers OnCreateDb throwing. OnStop is
                    // skipped only when OnCheckArgs fails.
                    OnStop();
                }
            }
            // Errors outrank warnings: one error and three warnings still give ExitCodeError.
            return L.Errors > 0 ? Consts.ExitCodes.ExitCodeError : L.Warnings > 0 ? Consts.ExitCodes.ExitCodeWarning : Consts.ExitCodes.ExitCodeSuccess;
        }

        public virtual GoNetDb OnCreateDb()
        {
            return new GoNetDb();
        }

        public virtual bool OnCheckArgs()
        {
            if (string.IsNullOrWhiteSpace(Env.WartoscPrzelacznika(Consts.CmdLineArgs.DBPATH, "")))
            {
                L.Error("Nie określono bazy danych (" + Consts.CmdLineArgs.DBPATH + ")!");
                return false;
            }
            return true;
        }

        public virtual bool OnStart()
        {
            L.Info(Consts.ExportCodes.LOG_START);
            // GDB is set before Connect, so OnStop can disconnect it even when Connect fails or
            // throws.
            GDB = OnCreateDb();
            GDB.Logger = L;
            GDB.Host = Env.WartoscPrzelacznika(Consts.CmdLineArgs.DBHOST, Consts.FirebirdDb.Localhost);
            GDB.Name = Env.WartoscPrzelacznika(Consts.CmdLineArgs.DBPATH, "");
            GDB.User = Env.WartoscPrzelacznika(Consts.CmdLineArgs.DBUSER, Consts.FirebirdDb.User);
            GDB.Pass = Env.WartoscPrzelacznika(Consts.CmdLineArgs.DBPASS, Consts.FirebirdDb.Pass);
            return GDB.Connect();
        }

        public virtual void OnExecute()
        {
        }

        public virtual void OnTest()
        {
        }

        public virtual void OnStop()
        {
            GDB?.Disconnect();
            L.Info(Consts.ExportCodes.LOG_KONIEC);
        }

        public virtual void OnHelp()
        {
            Console.WriteLine("Parametry:");
            ListHelpParam(Consts.CmdLineArgs.DBHOST, false, "serwer bazy danych", Consts.FirebirdDb.Localhost);
            ListHelpParam(Consts.CmdLineArgs.DBPATH, true, "ścieżka lub alias bazy danych", "/var/lib/firebird/3.0/data/gonet.fdb");
            ListHelpParam(Consts.CmdLineArgs.DBUSER, false, "użytkownik bazy danych", Consts.FirebirdDb.User);
            ListHelpParam(Consts.CmdLineArgs.DBPASS, false, "hasło użytkownika bazy danych", "");
            ListHelpParam(Consts.CmdLineArgs.LOGLEVEL, false, "poziom logowania (0 - debug, 1 - info, 2 - ostrzeżenia, 3 - błędy)", "1");
            ListHelpParam(Consts.CmdLineArgs.TEST, false, "tryb testowy", "");
        }

        public void ListHelpParam(string name, bool required, string text, string example)
        {
            // Pads "-name=example" left-aligned to 50 characters. With no example only "-name" is
            // shown, and required switches get " (wymagany)".
            Console.WriteLine($"  {"-" + name + (string.IsNullOrEmpty(example) ? "" : "=" + example),-50} {text}{(required ? " (wymagany)" : "")}");
        }

        /// <summary>
        /// Waits up to ms for the machine-wide lock of this program and id, so only one run per id
        /// works at a time.
        /// </summary>
        public bool BeginLock(int ms, int id)
        {
            // The name joins the runtime type name and id, so for Program and id 7 it is
            // "Program.7". Subclasses with other type names do not block each other.
            blokada = new Mutex(false, $"{GetType().Name}.{id}");
            try
            {
                if (blokada.WaitOne(ms))
                {
                    return true;
                }
            }
            catch (AbandonedMutexException)
            {
                // An abandoned mutex was left by a holder that ended without releasing it; the
                // wait still gains ownership, so the run goes on.
                return true;
            }
            L.Error($"Inny proces przetwarza już zadanie {id}!");
            // On timeout the handle is dropped and nulled, so a later EndLock does nothing.
            blokada.Dispose();
            blokada = null;
            return false;
        }

        public void EndLock()
        {
            // ReleaseMutex must come from the thread that won the wait in BeginLock, and it runs
            // before the handle is disposed.
            blokada?.ReleaseMutex();
            blokada?.Dispose();
            blokada = null;
        }

        public void UstawPostep(double procent)
        {
            // Rounded to a whole percent (42.6 gives "43%") and printed only at debug level.
            L.Debug($"Postęp: {procent:0}%");
        }
    }
}
