// Stand-in for the training server, which is not part of this program and cannot be had here.
// Listens on the prefix given as the first argument (http://127.0.0.1:8080/ when none) and answers
// POST /ews_chopstick/application with method=addExercise as SceneGame.uploadResult sends it:
// every field non-empty and the numbers numbers -> one line a session appended to exercises.log in the
// working folder and printed, and {"status":true}; anything else -> {"status":false,"message":...}, nothing recorded.
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Web;

static class Server
{
    static readonly string[] fields = { "userId", "token", "totalQuestion", "totalSecond", "everySecond", "finish", "miss", "duration" };

    static void Main(string[] args)
    {
        var listener = new HttpListener();
        listener.Prefixes.Add(args.Length > 0 ? args[0] : "http://127.0.0.1:8080/");
        listener.Start();
        Console.WriteLine("training server stand-in on " + string.Join(" ", listener.Prefixes));
        while (true)
        {
            HttpListenerContext context = listener.GetContext();
            string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
            string reply = answer(context.Request.HttpMethod, context.Request.Url.AbsolutePath, HttpUtility.ParseQueryString(body));
            byte[] bytes = Encoding.UTF8.GetBytes(reply);
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }

    static string answer(string httpMethod, string path, NameValueCollection form)
    {
        if (httpMethod != "POST" || path != "/ews_chopstick/application") { return fail("no such address: " + httpMethod + " " + path); }
        if (form["method"] != "addExercise") { return fail("unknown method: " + form["method"]); }
        string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        foreach (string field in fields)
        {
            double number;
            if (string.IsNullOrEmpty(form[field])) { return fail(field + " is missing"); }
            if (field != "userId" && field != "token" && !double.TryParse(form[field], NumberStyles.Float, CultureInfo.InvariantCulture, out number)) { return fail(field + " is not a number"); }
            line += " " + field + "=" + form[field];
        }
        File.AppendAllText("exercises.log", line + Environment.NewLine);
        Console.WriteLine(line);
        return "{\"status\":true}";
    }

    static string fail(string message)
    {
        Console.WriteLine("refused: " + message);
        return "{\"status\":false,\"message\":" + HttpUtility.JavaScriptStringEncode(message, true) + "}";
    }
}
