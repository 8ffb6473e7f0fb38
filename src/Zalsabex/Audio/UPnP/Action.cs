/*
 * Parses a UPnP service description (SCPD) from a forward-only XmlTextReader into a Schema holding
 * the spec version, actions and state variables, and answers whether a given name is among them.
 * Schema walks the document and hands the reader to Action at each action inside actionList and to
 * StateVariable at each stateVariable inside serviceStateTable. Action likewise hands it to
 * Argument inside argumentList. Each nested constructor consumes the reader up to its own closing
 * tag, so the caller resumes right after that element. Running out of input before the expected
 * closing tag throws SchemaParseException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace Zalsabex.Audio.UPnP
{
    public class Schema
    {
        public int Major { get; private set; }
        public int Minor { get; private set; }

        public IList<Action> Actions { get; private set; }

        public IList<StateVariable> StateVariables { get; private set; }

        /// <summary>
        /// Parsing stops at &lt;/scpd&gt;, and the reader is left on that end tag.
        /// </summary>
        internal Schema(XmlTextReader r)
        {
            Actions = new List<Action>();
            StateVariables = new List<StateVariable>();

            // Each flag is set on its section's start tag and cleared on its end tag, so action,
            // stateVariable, major and minor are taken only when they appear inside their proper
            // section.
            bool insidespecVersion = false;
            bool insideserviceStateTable = false;
            bool insideactionList = false;

            if (r.Read())
                while (true)
                {
                    if (r.NodeType == XmlNodeType.Element)
                    {
                        switch (r.Name)
                        {
                            case "specVersion":
                                insidespecVersion = true;
                                break;

                            case "serviceStateTable":
                                insideserviceStateTable = true;
                                break;

                            case "actionList":
                                insideactionList = true;
                                break;

                            case "action":
                                if (!insideactionList)
                                    break;

                                // Action reads through </action>, and the break then falls to the
                                // Read at the loop's end, which moves past that end tag.
                                Actions.Add(new Action(r));
                                break;

                            case "stateVariable":
                                if (!insideserviceStateTable)
                                    break;

                                StateVariables.Add(new StateVariable(r));
                                break;

                            case "major":
                                if (!insidespecVersion)
                                    continue;

                                // ReadElementString already advances past </major>, so continue
                                // skips the loop's Read, which would otherwise skip the following
                                // node. Invariant culture makes "1" parse as 1 in any locale.
                                Major = int.Parse(r.ReadElementString(), CultureInfo.InvariantCulture);
                                continue;

                            case "minor":
                                if (!insidespecVersion)
                                    continue;

                                Minor = int.Parse(r.ReadElementString(), CultureInfo.InvariantCulture);
                                continue;
                        }
                    }
                    else if (r.NodeType == XmlNodeType.EndElement)
                        switch (r.Name)
                        {
                            case "specVersion":
                                insidespecVersion = false;
                                break;

                            case "serviceStateTable":
                                insideserviceStateTable = false;
                                break;

                            case "actionList":
                                insideactionList = false;
                                break;
                            // Reaching </scpd> is the only normal exit.
                            case "scpd":
                                return;
                        }

                    if (!r.Read())
                        break;
                }

            // Reached only when Read returns false before </scpd>, as with a truncated document.
            throw new SchemaParseException("expected </scpd>");
        }

        /// <summary>
        /// This is a linear scan with ordinal, case-sensitive comparison, so "play" does not match
        /// an action named "Play".
        /// </summary>
        public bool SupportsAction(string action)
        {
            foreach (var a in Actions)
                if (a.Name == action)
                    return true;
            return false;
        }

        public bool SupportsStateVariable(string statevariable)
        {
            foreach (var sv in StateVariables)
                if (sv.Name == statevariable)
                    return true;
            return false;
        }
    }

    public class Argument
    {
        public string Name { get; private set; }

        public Direction Direction { get; private set; }

        /// <summary>
        /// Called with the reader on the argument start tag. The first Read moves past that tag,
        /// and the constructor returns with the reader on &lt;/argument&gt;.
        /// </summary>
        internal Argument(XmlTextReader r)
        {
            if (r.Read())
                while (true)
                {
                    if (r.NodeType == XmlNodeType.Element)
                        switch (r.Name)
                        {
                            case "name":
                                Name = r.ReadElementString();
                                continue;
                            case "direction":
                                // Only the exact text "out" yields Out; "in", "OUT" or any other
                                // value yields In.
                                Direction = (r.ReadElementString() == "out" ? Direction.Out : Direction.In);
                                continue;
                        }
                    else if (r.NodeType == XmlNodeType.EndElement)
                        if (r.Name == "argument")
                            return;

                    if (!r.Read())
                        break;
                }
            throw new SchemaParseException("expected </argument>");
        }
    }

    public class Action
    {
        public string Name { get; private set; }

        public IList<Argument> Arguments { get; private set; }

        /// <summary>
        /// Called with the reader on the action start tag, it returns with the reader on
        /// &lt;/action&gt;. The name case here catches the action's own name.
        /// </summary>
        internal Action(XmlTextReader r)
        {
            Arguments = new List<Argument>();

            bool insideargumentList = false;

            if (r.Read())
                while (true)
                {
                    if (r.NodeType == XmlNodeType.Element)
                        switch (r.Name)
                        {
                            case "name":
                                Name = r.ReadElementString();
                                continue;
                            case "argumentList":
                                insideargumentList = true;
                                break;
                            case "argument":
                                if (!insideargumentList)
                                    break;
                                // Argument consumes through </argument>, so the argument's name
                                // child never reaches the name case above.
                                Arguments.Add(new Argument(r));
                                break;
                        }
                    else if (r.NodeType == XmlNodeType.EndElement)
                        switch (r.Name)
                        {
                            case "argumentList":
                                insideargumentList = false;
                                break;
                            case "action":
                                return;
                        }

                    if (!r.Read())
                        break;
                }
            // Thrown when input ends before </action>.
            throw new SchemaParseException("expected </action>");
        }
    }
}
