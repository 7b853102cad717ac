/*
 * A script number is attached to a class through these attributes, and the Before or After
 * subclass tells ScriptActions which event that number belongs to.
 */
using System;

namespace WeltaZo.Setup.Database.Actions
{
    /// <summary>
    /// A plain ScriptActionAttribute is ignored by ScriptActions; only its two subclasses register
    /// a class.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class ScriptActionAttribute : Attribute
    {
        public ScriptActionAttribute(int number)
        {
            this.Number = number;
        }

        public int Number { get; private set; }
    }

    public class BeforeScriptActionAttribute : ScriptActionAttribute
    {

        public BeforeScriptActionAttribute(int number) : base(number)
        {
        }

    }
    public class AfterScriptActionAttribute : ScriptActionAttribute
    {

        public AfterScriptActionAttribute(int number) : base(number)
        {

        }

    }
}
