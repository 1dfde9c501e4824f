/*
 * Reads typed command lines and carries each one out against the running game. Run feeds lines one
 * at a time to Execute, which dispatches on the first word to the engine host or to the reflection
 * and UI helpers here. Commands that act on the game then run one frame so their effects show
 * before the next line. Errors are logged rather than thrown, and the loop stops at end of input,
 * on "quit", or once the host asks to quit.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

// The typed commands, one a line: frames N, wait SECONDS, call Type[index].Method [args], click NAME, type TEXT, key NAME,
// pause, resume, show, quit.
public static class Commands
{
	public static void Run(TextReader input)
	{
		string line;
		// The quit flag is checked before each read, so no further line is taken once a command
		// has requested quitting.
		while (!EngineHost.QuitRequested && (line = input.ReadLine()) != null)
			if (!Execute(line))
				break;
	}

	public static bool Execute(string line)
	{
		// Splitting drops empty entries, so repeated spaces are ignored; click and type join the
		// rest back with single spaces.
		string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
		// Blank lines and lines starting with '#' do nothing and let the loop go on.
		if (words.Length == 0 || words[0].StartsWith("#"))
			return true;
		try
		{
			switch (words[0])
			{
				// A missing or non-numeric count throws here and is reported by the catch below,
				// like every other bad argument.
				case "frames": EngineHost.Frames(int.Parse(words[1])); break;
				// Parsed with the invariant culture, so "0.5" means half a second whatever the
				// machine's locale.
				case "wait": EngineHost.Wait(float.Parse(words[1], CultureInfo.InvariantCulture)); break;
				// The result is printed first, then one frame runs so the call's effects land
				// before the next command.
				case "call": Print(Call(words[1], words.Skip(2).ToArray())); EngineHost.Frame(); break;
				case "click": Click(string.Join(" ", words.Skip(1))); EngineHost.Frame(); break;
				case "type": Type(string.Join(" ", words.Skip(1))); EngineHost.Frame(); break;
				case "key": EngineHost.PressKey(Enum.Parse<KeyCode>(words[1])); EngineHost.Frame(); break;
				// Pausing runs no frame, while resuming runs one so the game reacts to the resume.
				case "pause": EngineHost.SendApplicationPause(true); break;
				case "resume": EngineHost.SendApplicationPause(false); EngineHost.Frame(); break;
				case "show": EngineHost.Log(Show()); break;
				case "quit": return false;
				default: EngineHost.Log("unknown command: " + words[0]); break;
			}
		}
		catch (Exception e)
		{
			// Reflection wraps a called method's exception in another one, so the inner message is
			// shown when there is one.
			EngineHost.Log("command failed: " + line + ": " + (e.InnerException ?? e).Message);
		}
		// A command that made the host request quitting ends the loop as well.
		return !EngineHost.QuitRequested;
	}

	// A public method of the active object of that type, as a button's inspector wiring would call it.
	public static object Call(string target, params string[] args)
	{
		// The last dot splits type from method: "UIShop[1].Refresh" gives "UIShop[1]" and
		// "Refresh"; with no dot, Substring throws and the command is reported as failed.
		int dot = target.LastIndexOf('.');
		string typeName = target.Substring(0, dot), method = target.Substring(dot + 1);
		int index = 0;
		if (typeName.EndsWith("]"))
		{
			int open = typeName.IndexOf('[');
			// For "UIShop[1]", open is 6 and the length is 9 - 6 - 2 = 1, so "1" is parsed and the
			// name becomes "UIShop".
			index = int.Parse(typeName.Substring(open + 1, typeName.Length - open - 2));
			typeName = typeName.Substring(0, open);
		}
		// Matches the simple type name within GameSettings' assembly; First throws when no type
		// has that name.
		Type type = typeof(GameSettings).Assembly.GetTypes().First(t => t.Name == typeName);
		// Only active components are found; derived types count as instances of the named type.
		Object[] found = Object.FindObjectsOfType<Component>().Where(type.IsInstanceOfType).ToArray();
		if (index >= found.Length)
			throw new InvalidOperationException("no active " + typeName + (index > 0 ? "[" + index + "]" : ""));
		MethodInfo m = type.GetMethods(BindingFlags.Instance | BindingFlags.Public)
			.First(x => x.Name == method && x.GetParameters().Length >= args.Length && x.GetParameters().Skip(args.Length).All(p => p.IsOptional));
		// Given strings are converted to their parameter types, and missing trailing arguments
		// take their declared defaults: "3" for M(int a, bool b = false) yields [3, false].
		object[] values = m.GetParameters().Select((p, i) => i < args.Length ? Convert(args[i], p.ParameterType) : p.DefaultValue).ToArray();
		return m.Invoke(found[index], values);
	}

	static void Print(object result)
	{
		// Void methods return null and print nothing; coroutine enumerators are skipped, Unity
		// objects print their name, and anything else prints as JSON with fields included and
		// cycles dropped.
		if (result != null && !(result is System.Collections.IEnumerator))
			EngineHost.Log("=> " + (result is Object o ? o.name : JsonSerializer.Serialize(result, new JsonSerializerOptions { IncludeFields = true, ReferenceHandler = ReferenceHandler.IgnoreCycles })));
	}

	/// <summary>
	/// Enum names match case-insensitively; other types go through ChangeType with the invariant
	/// culture, so "1.5" becomes a float.
	/// </summary>
	static object Convert(string value, Type type) =>
		type.IsEnum ? Enum.Parse(type, value, true) : System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);

	public static void Click(string name)
	{
		// Matches the object name exactly and fires onClick directly, without any pointer event.
		Button button = Object.FindObjectsOfType<Button>().FirstOrDefault(b => b.name == name && b.enabled && b.interactable);
		if (button == null)
			throw new InvalidOperationException("no active button " + name);
		button.onClick.Invoke();
	}

	// Text typed into the focused input field, then the keyboard's done.
	static void Type(string text)
	{
		// The field must already have focus; it is given the whole text, closed, and its end-edit
		// listeners get the same text.
		InputField field = Object.FindObjectsOfType<InputField>().FirstOrDefault(f => f.isFocused && f.interactable);
		if (field == null)
			throw new InvalidOperationException("no focused input field");
		field.text = text;
		field.DeactivateInputField();
		field.onEndEdit.Invoke(text);
	}

	// The active scene, screen and popup, and the text of the active Text components that are not scaled away.
	public static string Show()
	{
		var s = new StringBuilder("scene: " + SceneManager.GetActiveScene().name);
		UIScreenController screens = Singleton<UIScreenController>.Instance;
		if (screens != null && screens.currentScreen != null)
			s.Append("\nscreen: " + screens.currentScreen.screenType);
		PopupManager popups = Singleton<PopupManager>.Instance;
		if (popups != null && popups.GetActualPopup != null)
			s.Append("\npopup: " + popups.GetActualPopup.GetType().Name);
		// Each text goes on one line of its own, with embedded newlines turned into spaces.
		foreach (Text text in Object.FindObjectsOfType<Text>())
			if (text.enabled && !string.IsNullOrEmpty(text.text) && Shown(text.transform))
				s.Append("\ntext " + Path(text.transform) + ": " + text.text.Replace("\n", " "));
		return s.ToString();
	}

	/// <summary>
	/// Walks up to the root: a zero x scale on the text or any ancestor hides it, while the other
	/// axes are not checked.
	/// </summary>
	static bool Shown(Transform t) => t == null || t.localScale.x != 0 && Shown(t.parent);

	/// <summary>
	/// Gives a slash-separated path from the root, such as "Canvas/Shop/Title".
	/// </summary>
	static string Path(Transform t) => t.parent == null ? t.name : Path(t.parent) + "/" + t.name;
}
