// Stand-in for the Dialogue System for Unity (PixelCrushers.DialogueSystem, an asset that no
// registry serves): a small working replacement. The host fills the conversation table and plays a
// conversation's script by calling the game's registered Lua functions by name; the dialogue
// variables are saved and restored by PersistentDataManager.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    public interface IDialogueUI { }

    public class UnityUIDialogueUI : MonoBehaviour, IDialogueUI { }

    public enum DatabaseResetOptions { RevertToDefault }

    public static class DialogueManager
    {
        private static readonly HashSet<string> conversations = new HashSet<string>();
        private static string active;

        public static IDialogueUI DialogueUI { get; set; }

        public static string lastConversationStarted { get; private set; }

        public static bool IsConversationActive { get { return active != null; } }

        /// <summary>Not Dialogue System API: the host adds a conversation to the database.</summary>
        public static void AddConversation(string title) { conversations.Add(title); }

        /// <summary>Not Dialogue System API: empties the database and stops any conversation.</summary>
        public static void ResetDatabase()
        {
            conversations.Clear();
            active = null;
            lastConversationStarted = null;
            DialogueUI = null;
            DialogueLua.variables.Clear();
        }

        public static bool ConversationHasValidEntry(string title) { return conversations.Contains(title); }

        public static void StartConversation(string title)
        {
            if (!conversations.Contains(title))
            {
                Debug.LogWarning("Dialogue System: conversation '" + title + "' not found in database.");
                return;
            }
            active = title;
            lastConversationStarted = title;
        }

        public static void StopConversation() { active = null; }
    }

    public static class Lua
    {
        private static readonly Dictionary<string, KeyValuePair<object, MethodInfo>> functions = new Dictionary<string, KeyValuePair<object, MethodInfo>>();

        public static void RegisterFunction(string functionName, object target, MethodInfo method)
        {
            functions[functionName] = new KeyValuePair<object, MethodInfo>(target, method);
        }

        public static void UnregisterFunction(string functionName) { functions.Remove(functionName); }

        /// <summary>Not Dialogue System API: whether a function is registered.</summary>
        public static bool IsRegistered(string functionName) { return functions.ContainsKey(functionName); }

        /// <summary>
        /// Not Dialogue System API: what a conversation's script does when it calls a registered
        /// function; arguments are converted to the parameter types as Lua does.
        /// </summary>
        public static object Call(string functionName, params object[] args)
        {
            KeyValuePair<object, MethodInfo> f;
            if (!functions.TryGetValue(functionName, out f)) throw new InvalidOperationException("Lua: attempt to call a nil value (global '" + functionName + "')");
            ParameterInfo[] parameters = f.Value.GetParameters();
            object[] converted = parameters.Select((p, i) => Convert.ChangeType(args[i], p.ParameterType, CultureInfo.InvariantCulture)).ToArray();
            try { return f.Value.Invoke(f.Key, converted); }
            catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); throw; }
        }
    }

    public static class DialogueLua
    {
        internal static readonly Dictionary<string, string> variables = new Dictionary<string, string>();

        public static void SetVariable(string variable, object value) { variables[variable] = Convert.ToString(value, CultureInfo.InvariantCulture); }

        public static string GetVariable(string variable)
        {
            string v;
            return variables.TryGetValue(variable, out v) ? v : null;
        }
    }

    public static class PersistentDataManager
    {
        public static string GetSaveData()
        {
            return string.Join(";", DialogueLua.variables.Select(kv => Uri.EscapeDataString(kv.Key) + "=" + Uri.EscapeDataString(kv.Value)).ToArray());
        }

        public static void ApplySaveData(string saveData, DatabaseResetOptions databaseResetOptions = DatabaseResetOptions.RevertToDefault)
        {
            DialogueLua.variables.Clear();
            if (string.IsNullOrEmpty(saveData)) return;
            foreach (string pair in saveData.Split(';'))
            {
                int eq = pair.IndexOf('=');
                if (eq > 0) DialogueLua.variables[Uri.UnescapeDataString(pair.Substring(0, eq))] = Uri.UnescapeDataString(pair.Substring(eq + 1));
            }
        }
    }
}
