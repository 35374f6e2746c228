/*
 * Abstracts the interactive console that a PowerShell host talks to. It covers reading lines and
 * keys, writing plain, coloured or labelled text and error lines, answering prompts for field
 * values, marking readiness for the next command and showing the current remote session's machine.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Management.Automation;
using System.Management.Automation.Host;
using System.Management.Automation.Runspaces;

namespace SelbeLix.WAP.Common.PowerShell.PsHost
{
    public interface IClientConsole
    {
        string ReadLine();
        KeyInfo ReadKey();
        KeyInfo ReadKeyWithOptions(ReadKeyOptions options);
        void WriteLineEmpty();
        void WriteLine(string value);
        void WriteLineWithParams(string value, params object[] args);
        void WriteLineWithColor(System.ConsoleColor foregroundColor, System.ConsoleColor backgroundColor, string value);
        void WriteLineWithColor(System.ConsoleColor foregroundColor, string value);
        void Write(string value);
        void WriteWithColor(System.ConsoleColor foregroundColor, System.ConsoleColor backgroundColor, string value);
        void WriteWithColor(System.ConsoleColor foregroundColor, string value);
        /// <summary>
        /// Returns the entered values keyed by name for the given field descriptions, the same
        /// shape that PowerShell's host Prompt uses.
        /// </summary>
        Dictionary<string, PSObject> Prompt(string caption, string message,
            Collection<FieldDescription> descriptions);
        void ReadyForNextCommand();
        void WriteLineWithLabel(string label, string value);
        void WriteSuccessLineWithLabel(string label, string value);
        void WriteErrorLineWithLabel(string label, string value);
        void WriteErrorLine(string value);
        void SetCurrentPsSessionInfo(string machineName);
    }
}
