// Stand-in for the phone: starts the UI thread and the app, shows the page on top after each command,
// and takes the user's taps, typing and answers to alerts, prompts and pickers.
using System;
using System.Linq;
using Host;
using MemoInk;
using Xamarin.Forms.StandIn;

Console.WriteLine("Commands: N (click, tap or toggle control N), N text (type into entry N), back, quit.");
Settle(() => new App());
while (true)
{
    var screen = Screen.Read();
    Console.WriteLine();
    Console.WriteLine(screen);
    while (UiThread.Errors.TryDequeue(out var error))
        Console.WriteLine("ERROR: " + error);
    Console.Write("> ");
    var line = Console.ReadLine();
    if (line == null || line.Trim() == "quit")
        break;

    var question = Question.Pending.FirstOrDefault();
    if (question != null)
    {
        if (question.Kind == "Alert" && !question.Buttons.Contains(line.Trim()))
            Console.WriteLine("Answer with one of: " + string.Join(", ", question.Buttons));
        else
            Settle(() => question.Answer(line.Trim()));
        continue;
    }
    if (line.Trim() == "back")
    {
        Settle(Screen.Back);
        continue;
    }
    var parts = line.Split(' ', 2);
    if (int.TryParse(parts[0], out var number) && number >= 1 && number <= screen.Controls.Count)
        Settle(() => screen.Controls[number - 1].Use(parts.Length > 1 ? parts[1] : ""));
    else
        Console.WriteLine("Type N, N text, back or quit.");
}

static void Settle(Action action)
{
    try
    {
        UiThread.Run(action);
    }
    catch (TimeoutException)
    {
        Console.WriteLine("(the app is still busy)");
    }
}
