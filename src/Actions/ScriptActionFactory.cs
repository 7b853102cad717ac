/*
 * Finds script actions by number and event. On the first access to Instance, reflection scans this
 * assembly for types carrying a script-action attribute and files each type under its number in a
 * Before or an After dictionary. Find then creates a new object of the filed type on every call,
 * or returns null when no type is filed. The lock around Instance makes the scan run only once.
 */
using System;
using System.Collections.Generic;

namespace WeltaZo.Setup.Database.Actions
{
    interface IScriptAction
    {
        void Execute(string connectionString);
    }

    sealed class ScriptActions
    {
        public enum ScriptActionEvent
        {
            Before,
            After
        }

        Dictionary<int, Type> BeforeScriptActions = new Dictionary<int, Type>();
        Dictionary<int, Type> AfterScriptActions = new Dictionary<int, Type>();

        private ScriptActions()
        {
            var types = typeof(IScriptAction).Assembly.GetTypes();
            foreach (var type in types)
            {
                // Only the first attribute found is examined, and inherit is true, so attributes
                // declared on base classes also count.
                var attr = type.GetCustomAttributes(typeof(ScriptActionAttribute), true);
                if (attr == null || attr.Length == 0)
                    continue;

                var sca = attr[0] as ScriptActionAttribute;
                if (sca != null)
                {
                    var bsca = sca as BeforeScriptActionAttribute;
                    if (bsca != null)
                    {
                        // When two types share a number, the first one returned by GetTypes is
                        // kept and the other is skipped without notice.
                        if (!BeforeScriptActions.ContainsKey(bsca.Number))
                            BeforeScriptActions.Add(bsca.Number, type);
                    }
                    else
                    {
                        var asca = sca as AfterScriptActionAttribute;
                        if (asca != null)
                        {
                            if (!AfterScriptActions.ContainsKey(asca.Number))
                                AfterScriptActions.Add(asca.Number, type);
                        }
                    }
                }
            }

        }

        static ScriptActions instance = null;
        static readonly object instanceLock = new object();
        public static ScriptActions Instance
        {
            get
            {
                lock (instanceLock)
                {
                    if (instance == null)
                    {
                        instance = new ScriptActions();
                    }
                    return instance;
                }
            }
        }


        /// <summary>
        /// Each call uses the parameterless constructor. For example, Find(1316, After) yields a
        /// new MigrateDocTabSettings, while Find(1316, Before) returns null. A filed type that does
        /// not implement IScriptAction also comes back as null from the cast.
        /// </summary>
        public IScriptAction Find(int number, ScriptActionEvent sae)
        {
            if( sae == ScriptActionEvent.Before)
            {
                if (this.BeforeScriptActions.ContainsKey(number))
                    return Activator.CreateInstance(this.BeforeScriptActions[number]) as IScriptAction;
            }
            if (sae == ScriptActionEvent.After)
            {
                if (this.AfterScriptActions.ContainsKey(number))
                    return Activator.CreateInstance(this.AfterScriptActions[number]) as IScriptAction;
            }

            return null;
        }
    }
}
