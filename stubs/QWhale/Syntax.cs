// Stand-in for the QWhale C# parser (not served): holds the settings and the assemblies registered for
// code completion, which this stand-in does not offer; it parses nothing, so it finds no declarations.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;

namespace QWhale.Syntax
{
    [Flags]
    public enum SyntaxOptions
    {
        None = 0,
        Recursive = 1,
        ContinueTokenLoop = 2,
        Brackets = 4,
        Scopes = 8
    }

    public interface ISyntaxNode
    {
        Point Position { get; }
    }
}

namespace QWhale.Syntax.Parsers
{
    public class CsParser
    {
        private readonly List<string> m_assemblies = new List<string>();

        public int DefaultState { get; set; }

        public QWhale.Syntax.SyntaxOptions Options { get; set; }

        public string XmlScheme { get; set; }

        public void RegisterAssembly(string assemblyName)
        {
            m_assemblies.Add(assemblyName);
        }

        public void RegisterAssembly(Assembly assembly)
        {
            m_assemblies.Add(assembly.FullName);
        }

        public object FindDeclaration(string text, Point position)
        {
            return null;
        }
    }
}
