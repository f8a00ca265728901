/*
 * Runs an interactive line editor for the shell. RunShell prints the prompt, and CmdLineLoop edits
 * the shared Line buffer key by key. A non-blank line is then stored in History and passed to
 * Execute, which parses and runs it through CmdParser and prints a coloured result. Each edit
 * changes Line first, then RefreshCmdLine redraws it. CursorLeft and CursorRight keep the console
 * cursor in step with the logical Cursor index, wrapping at the window width.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Peltebex.KEApi;

namespace Peltebex.KShell
{
internal class CmdLineEditor
{
	#region Constants

    private const int HistoryMax = 100;
    private const string Prompt = "kshell> ";
    private const ConsoleColor ColorPartialSuccess = ConsoleColor.DarkYellow;
    private const ConsoleColor ColorSuccess = ConsoleColor.DarkGreen;
    private const ConsoleColor ColorError = ConsoleColor.Red;
    private const ConsoleColor ColorInfo = ConsoleColor.Blue;
    private const ConsoleColor ColorAutocomplete = ConsoleColor.White;

	#endregion

    /// <summary>
    /// Index into Line, from 0 to Line.Length. The console column is (Prompt.Length + Cursor)
    /// wrapped at the window width.
    /// </summary>
    private int Cursor = 0;

    public static void PrintErrorMsg(string msg)
    {
        Console.ForegroundColor = ColorError;
        Console.Error.WriteLine(msg);
        Console.ResetColor();
    }

    public static void PrintInfoMsg(string msg)
    {
        Console.ForegroundColor = ColorInfo;
        Console.WriteLine(msg);
        Console.ResetColor();
    }

    public void Execute(string command)
    {
		try
		{
			CmdParser c = new CmdParser(command);
            uint ret = c.Execute();
            // 0 means success and 0x10 means partial success. Other codes are turned into text by
            // KEApiCS.PrintError.
            switch (ret)
            {
                case 0:
                    Console.ForegroundColor = ColorSuccess;
                    break;
                case 0x10:
                    Console.ForegroundColor = ColorPartialSuccess;
                    break;
                default:
                    Console.ForegroundColor = ColorError;
                    break;
            }
            if(ret == 0)
            {
                Console.WriteLine("KEAPI_RET_SUCCESS");
            }
            else if(ret == 0x10)
            {
                Console.WriteLine("KEAPI_RET_PARTIAL_SUCCESS");
            }
            else
            {
                Console.WriteLine("Returned error: " + KEApiCS.PrintError(ret));
            }
            // Out parameters are printed only after success or partial success, in the colour
            // chosen above.
            if(ret == 0x10 || ret == 0)
            {
                foreach (string name in c.Outs.Keys)
                {
                    Console.WriteLine(c.PrintOutParam(name));
                }
            }
            Console.ResetColor();
		}
		catch (CmdParserException e)
		{
			// Only parser errors are caught and shown in red on stderr. Other exceptions leave
			// this method.
			PrintErrorMsg(e.Message);
		}
    }

    public void RunShell()
    {
        PrintInfoMsg(String.Format("Hello, This Is K(EApi)Shell running on '{0}'. \r\nUse <Tab> to autocomplete and context help.\r\nPress <Esc> to exit", Environment.OSVersion.Platform));
        while (true) {
            Console.Write(Prompt);
            CmdLineLoop();
            Console.WriteLine();
            if (Line.ToString().Trim().Length > 0)
            {
                // Drops the oldest entries first, so History never holds more than HistoryMax
                // entries after the add.
                while (History.Count >= HistoryMax) {
                    History.RemoveAt(0);
                }
                History.Add(Line);
                Execute(Line.ToString());
                // A new builder is used so the one stored in History is not edited by the next
                // line.
                Line = new StringBuilder();
            }
        }
    }

    private StringBuilder Line = new StringBuilder();
    private List<StringBuilder> History = new List<StringBuilder>();
    private void CmdLineLoop()
    {
        // Starts at 0 because the prompt has just been written and the new line is empty.
        Cursor = 0;
        ConsoleKeyInfo ch;
        // -1 means not browsing history. It is reset for each new line.
        int HistoryPointer = -1;
        while (true)
        {
            // Polls every 10 ms instead of blocking in ReadKey.
            if (Console.KeyAvailable == false)
            {
                System.Threading.Thread.Sleep(10);
                continue;
            }

            // intercept=true stops the key from being echoed, because all output goes through
            // RefreshCmdLine.
            ch = Console.ReadKey(true);
            if (ch.Key == ConsoleKey.Enter)
            {
                // Moves the console cursor past the whole line, so the newline in RunShell does
                // not overwrite text.
                DoEnd();
                break;
            }
            switch (ch.Key)
            {
                case ConsoleKey.UpArrow:
                    HistoryPointer = HistoryUp(HistoryPointer);
                    break;
                case ConsoleKey.DownArrow:
                    HistoryPointer = HistoryDown(HistoryPointer);
                    break;
                case ConsoleKey.Tab:
                    DoAutocomplete();
                    break;
                case ConsoleKey.Escape:
                    KShell.ConsoleCtrlCheck(KShell.CtrlTypes.CTRL_C_EVENT);
                    Environment.Exit(1);
                    break;
                case ConsoleKey.LeftArrow:
                    CursorLeft();
                    break;
                case ConsoleKey.RightArrow:
                    CursorRight();
                    break;
                case ConsoleKey.Home:
                    DoHome();
                    break;
                case ConsoleKey.End:
                    DoEnd();
                    break;
                case ConsoleKey.Delete:
                    Delete();
                    break;
                case ConsoleKey.Backspace:
                    Backspace();
                    break;
                default:
                    // Keys that produce no character, such as function keys, are ignored.
                    if (ch.KeyChar != 0x0)
                    {
                        Insert(ch.KeyChar);
                    }
                    break;
            }
        }
    }
   
    private void DoAutocomplete()
    {
        // Only the text left of the cursor is completed.
        string substring = Line.ToString(0, Cursor);
        Autocomplete AC = new Autocomplete(substring);
        string[] cmds = AC.Complete();
        if (cmds.Length == 0)
        {
            Console.Write('\a');
            return;
        }
        if (cmds.Length > 1)
        {
            Console.Write('\a');
            int temp_cursor = Cursor;
            // autocomplete options display
            DoEnd();
            Console.ForegroundColor = ColorAutocomplete;
            Console.WriteLine();
            Console.WriteLine(String.Join(" ", cmds));
            Console.ResetColor();
            // restore cmdline
            if (AC.ToRemove > 0)
            {
                // Example: typed "ge" matching "getA" and "getB" gives ToRemove 2 and ToReplace
                // "get", so "ge" becomes "get" and temp_cursor moves right by 1.
                Line.Remove(temp_cursor - AC.ToRemove, AC.ToRemove);
                Line.Insert(temp_cursor - AC.ToRemove, AC.ToReplace);
                temp_cursor += AC.ToReplace.Length - AC.ToRemove;
            }
            Console.Write(Prompt + Line.ToString());
            // After the prompt and line are written, the console sits at the end of the line.
            // Setting Cursor to Line.Length matches that, and the loop then steps back to the
            // restored position.
            Cursor = Line.Length;
            while (Cursor != temp_cursor)
            {
                CursorLeft();
            }
        }
        else
        {
            int oldLength = Line.Length;
            // A single match replaces the typed word with the full name plus a space.
            Line.Remove(Cursor - AC.ToRemove, AC.ToRemove);
            Line.Insert(Cursor - AC.ToRemove, cmds[0] + " ");
            RefreshCmdLine(oldLength);
            // The cursor moves from the end of the typed word past the name and its trailing space.
            for (int i = 0; i < cmds[0].Length + 1 - AC.ToRemove; i++)
            {
                // Example: Cursor 2 after typing "ge" and inserting "getA " takes 5 + ... − 2 = 3
                // steps right, ending after the space.
                CursorRight();
            }
        }
    }

    private int HistoryUp(int HistoryPointer)
    {
        int cur_line_length = Line.Length;
        // Moving home first puts the console cursor on the prompt row, which RefreshCmdLine's row
        // arithmetic expects.
        DoHome();

        if (HistoryPointer > 0)
        {
            Line = new StringBuilder(History[--HistoryPointer].ToString());
        }
        else if (HistoryPointer == 0)
        {
            return HistoryPointer;
        }
        else
        {
            if (History.Count == 0)
            {
                return HistoryPointer;
            }
            // On the first Up press, a non-empty current line is appended so Down can return to
            // it. The pointer still names the entry that was last before the append.
            HistoryPointer = History.Count - 1;
            if (Line.Length > 0)
            {
                History.Add(Line);
            }
            Line = new StringBuilder(History[HistoryPointer].ToString());
        }
        RefreshCmdLine(cur_line_length);
        DoEnd();
        return HistoryPointer;
    }

    private int HistoryDown(int HistoryPointer)
    {
        int cur_line_length = Line.Length;
        DoHome();

        // At the newest entry, or when not browsing, Down does nothing.
        if (HistoryPointer == History.Count - 1)
        {
            return HistoryPointer;
        }
        else if (HistoryPointer == History.Count - 2)
        {
            ++HistoryPointer;
            Line = new StringBuilder(History[HistoryPointer].ToString());
        }
        else if (HistoryPointer >= 0)
        {
            ++HistoryPointer;
            Line = new StringBuilder(History[HistoryPointer].ToString());
        }
        else
        {
            return HistoryPointer;
        }
        RefreshCmdLine(cur_line_length);
        DoEnd();
        return HistoryPointer;
    }

    private void Insert(char ch)
    {
        Line.Insert(Cursor, ch);
        // The old text was one character shorter, and that length is what gets blanked.
        RefreshCmdLine(Line.Length-1);
        CursorRight();
    }

    private void Delete()
    {
        if (Cursor < Line.Length)
        {
            Line.Remove(Cursor, 1);
            // The old text was one character longer.
            RefreshCmdLine(Line.Length+1);
        }
    }

    private void Backspace()
    {
        if (Cursor > 0)
        {
            // Backspace is a step left followed by a delete at the new position.
            CursorLeft();
            Delete();
        }
    }

    private void DoEnd()
    {
        while (Cursor < Line.Length)
        {
            CursorRight();
        }
    }

    private void DoHome()
    {
        while (Cursor > 0)
        {
            CursorLeft();
        }
    }

    private void CursorLeft()
    {
        if (Cursor == 0)
        {
            return;
        }
        --Cursor;
        if (Console.CursorLeft > 0)
        {
            --Console.CursorLeft;
        }
        else
        {
            // At column 0 the cursor wraps to the last column of the previous row.
            Console.CursorLeft = Console.WindowWidth - 1;
            --Console.CursorTop;
        }
    }

    private void CursorRight()
    {
        if (Cursor == Line.Length)
        {
            return;
        }
        ++Cursor;
        if (Console.CursorLeft == Console.WindowWidth - 1)
        {
            // On the bottom row, WriteLine scrolls the window and puts the cursor at column 0 of
            // the new row.
            if (Console.CursorTop == Console.WindowHeight - 1)
            {
                Console.WriteLine();
                return;
            }
            Console.CursorLeft = 0;
            ++Console.CursorTop;
        }
        else
        {
            ++Console.CursorLeft;
        }
    }

    private void RefreshCmdLine(int ToClear)
    {
        // Goes up the rows spanned by prompt plus cursor. Example: width 80, prompt 8, Cursor 100
        // gives 108/80 = 1 row up.
        Console.SetCursorPosition(Prompt.Length, Console.CursorTop - (Cursor + Prompt.Length) / Console.WindowWidth); //move cursor to 0 (+ prompt)

        if (ToClear > 0)
        {
            // Overwrites the old text with spaces, then returns to the start of the line.
            Console.Write(new string(' ', ToClear));
            Console.SetCursorPosition(Prompt.Length, Console.CursorTop - (ToClear + Prompt.Length) / Console.WindowWidth);
        }

        Console.Write(Line.ToString());

		if(Environment.OSVersion.Platform == PlatformID.Unix)
		{
		    //hack to get around console's weird Unix behavior
		    if ((Line.Length + Prompt.Length) % Console.WindowWidth == 0 && Line.Length > 0)
		    {
		        Console.WriteLine();
		    }
		}

        Console.SetCursorPosition(Prompt.Length, Console.CursorTop - (Line.Length + Prompt.Length) / Console.WindowWidth);
        Console.CursorLeft = (Cursor + Prompt.Length) % Console.WindowWidth;
        Console.CursorTop = Console.CursorTop + (Cursor + Prompt.Length) / Console.WindowWidth;
    }
}
}
