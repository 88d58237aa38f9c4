// Stands in for Silverlight 5's XAML build step (no registry serves Silverlight): a partial class with named fields and InitializeComponent for each .xaml with x:Class.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Text;

namespace XamlGenerator
{
    [Generator]
    public sealed class XamlClassGenerator : IIncrementalGenerator
    {
        const string XNs = "http://schemas.microsoft.com/winfx/2006/xaml";

        static readonly DiagnosticDescriptor BadXaml = new DiagnosticDescriptor("XAML001", "XAML not readable",
            "{0}: {1}", "Xaml", DiagnosticSeverity.Error, true);
        static readonly DiagnosticDescriptor UnknownType = new DiagnosticDescriptor("XAML002", "XAML element type not found",
            "{0}: element '{1}' (xmlns '{2}') named '{3}' has no type here; its field is typed object", "Xaml", DiagnosticSeverity.Warning, true);

        /// <summary>The CLR namespaces an xmlns stands for; the Silverlight presentation, SDK and Toolkit xmlns take all the stand-in's namespaces.</summary>
        public static string[] Namespaces(string xmlns)
        {
            if (xmlns.StartsWith("clr-namespace:"))
            {
                string ns = xmlns.Substring("clr-namespace:".Length);
                int semi = ns.IndexOf(';');
                return new[] { (semi < 0 ? ns : ns.Substring(0, semi)).Trim() };
            }
            if (xmlns.StartsWith("using:")) return new[] { xmlns.Substring(6).Trim() };
            if (xmlns.StartsWith("http://schemas.microsoft.com/winfx/2006/xaml/presentation") || xmlns == "http://schemas.microsoft.com/client/2007")
                return new[] { "System.Windows", "System.Windows.Controls", "System.Windows.Controls.Primitives", "System.Windows.Shapes",
                    "System.Windows.Media", "System.Windows.Media.Imaging", "System.Windows.Media.Animation", "System.Windows.Media.Effects",
                    "System.Windows.Documents", "System.Windows.Ink", "System.Windows.Data", "System.Windows.Input",
                    "System.Windows.Controls.DataVisualization", "System.Windows.Controls.Theming", "System.Windows.Navigation" };
            return new string[0];
        }

        public void Initialize(IncrementalGeneratorInitializationContext context)
        {
            var files = context.AdditionalTextsProvider
                .Where(f => f.Path.EndsWith(".xaml", System.StringComparison.OrdinalIgnoreCase))
                .Combine(context.AnalyzerConfigOptionsProvider)
                .Select((pair, ct) =>
                {
                    var options = pair.Right.GetOptions(pair.Left);
                    string path;
                    if (!options.TryGetValue("build_metadata.AdditionalFiles.XamlPath", out path) || string.IsNullOrEmpty(path))
                        path = Path.GetFileName(pair.Left.Path);
                    string assembly;
                    pair.Right.GlobalOptions.TryGetValue("build_property.AssemblyName", out assembly);
                    return new XamlFile(pair.Left.Path, path.Replace('\\', '/'), assembly ?? "", pair.Left.GetText(ct)?.ToString() ?? "");
                });
            context.RegisterSourceOutput(files.Collect().Combine(context.CompilationProvider), (spc, pair) =>
            {
                // the classes the .xaml files declare: an element of one of them is typed by it even where its code-behind is not in the build
                var classes = new HashSet<string>();
                foreach (var f in pair.Left)
                {
                    var m = System.Text.RegularExpressions.Regex.Match(f.Text, "x:Class=\"([^\"]+)\"");
                    if (m.Success) classes.Add(m.Groups[1].Value);
                }
                foreach (var f in pair.Left) Generate(spc, f, pair.Right, classes);
            });
        }

        sealed class XamlFile
        {
            public XamlFile(string fullPath, string path, string assembly, string text) { FullPath = fullPath; Path = path; Assembly = assembly; Text = text; }
            public readonly string FullPath, Path, Assembly, Text;
        }

        static void Generate(SourceProductionContext spc, XamlFile file, Compilation compilation, HashSet<string> classes)
        {
            XElement root;
            try { root = XDocument.Parse(file.Text).Root; }
            catch (XmlException e)
            {
                spc.ReportDiagnostic(Diagnostic.Create(BadXaml, Location.None, file.Path, e.Message));
                return;
            }
            string className = (string)root.Attribute(XName.Get("Class", XNs));
            if (string.IsNullOrEmpty(className)) return;
            int dot = className.LastIndexOf('.');
            string ns = dot < 0 ? null : className.Substring(0, dot), name = className.Substring(dot + 1);

            INamedTypeSymbol declared = compilation.GetTypeByMetadataName(className);
            // a class written whole in code (not partial) loads its XAML itself
            if (declared != null && !declared.DeclaringSyntaxReferences.Any(r => r.GetSyntax() is TypeDeclarationSyntax t && t.Modifiers.Any(SyntaxKind.PartialKeyword)))
                return;
            var members = new HashSet<string>(declared == null ? new string[0] : declared.GetMembers().Select(m => m.Name));
            INamedTypeSymbol rootType = Resolve(compilation, root.Name);
            // a class whose code names no base takes the root element's, as Silverlight's build gave it
            bool rootBase = rootType != null && (declared == null || declared.BaseType == null || declared.BaseType.SpecialType == SpecialType.System_Object);
            bool hasFindName = rootType != null && HasMember(rootBase ? rootType : declared, "FindName");

            var fields = new List<KeyValuePair<string, string>>();
            var seen = new HashSet<string>();
            Collect(spc, file, compilation, root, fields, seen, members, classes);

            var sb = new StringBuilder();
            sb.AppendLine("// <auto-generated>Written by the XAML build step from " + file.Path + "</auto-generated>");
            sb.AppendLine("#pragma warning disable");
            if (ns != null) sb.Append("namespace ").Append(ns).AppendLine(" {");
            // x:Class is public unless the code-behind says otherwise
            sb.Append(declared == null ? "public partial class " : "partial class ").Append(name);
            if (rootBase) sb.Append(" : ").Append(rootType.ToDisplayString(SymbolDisplayFormat.FullyQualifiedFormat));
            sb.AppendLine(" {");
            foreach (var f in fields)
                sb.Append("    internal ").Append(f.Value).Append(' ').Append(Id(f.Key)).AppendLine(";");
            if (!members.Contains("InitializeComponent"))
            {
                if (!members.Contains("_contentLoaded")) sb.AppendLine("    private bool _contentLoaded;");
                sb.AppendLine("    [global::System.Diagnostics.DebuggerNonUserCode]");
                sb.AppendLine("    public void InitializeComponent() {");
                sb.AppendLine("        if (_contentLoaded) return;");
                sb.AppendLine("        _contentLoaded = true;");
                sb.Append("        global::System.Windows.Application.LoadComponent(this, new global::System.Uri(\"/")
                    .Append(file.Assembly).Append(";component/").Append(file.Path).AppendLine("\", global::System.UriKind.Relative));");
                if (hasFindName)
                    foreach (var f in fields)
                        sb.Append("        this.").Append(Id(f.Key)).Append(" = ((").Append(f.Value).Append(")(this.FindName(\"").Append(f.Key).AppendLine("\")));");
                sb.AppendLine("    }");
            }
            sb.AppendLine("}");
            if (ns != null) sb.AppendLine("}");
            spc.AddSource(file.Path.Replace('/', '_').Replace('\\', '_') + ".g.cs", SourceText.From(sb.ToString(), Encoding.UTF8));
        }

        static void Collect(SourceProductionContext spc, XamlFile file, Compilation compilation, XElement e,
            List<KeyValuePair<string, string>> fields, HashSet<string> seen, HashSet<string> members, HashSet<string> classes)
        {
            string local = e.Name.LocalName;
            if (local.Contains("."))
            {
                foreach (var child in e.Elements()) Collect(spc, file, compilation, child, fields, seen, members, classes);
                return;
            }
            string n = (string)e.Attribute(XName.Get("Name", XNs)) ?? (string)e.Attribute("Name");
            if (!string.IsNullOrEmpty(n) && SyntaxFacts.IsValidIdentifier(n) && seen.Add(n) && !members.Contains(n))
            {
                INamedTypeSymbol t = Resolve(compilation, e.Name);
                string type = t != null ? t.ToDisplayString(SymbolDisplayFormat.FullyQualifiedFormat)
                    : Namespaces(e.Name.NamespaceName).Select(ns => ns + "." + local).Where(classes.Contains).Select(c => "global::" + c).FirstOrDefault();
                if (type == null)
                    spc.ReportDiagnostic(Diagnostic.Create(UnknownType, Location.Create(file.FullPath, default(TextSpan), default(LinePositionSpan)),
                        file.Path, local, e.Name.NamespaceName, n));
                fields.Add(new KeyValuePair<string, string>(n, type ?? "object"));
            }
            // the names inside a template or style belong to the tree it builds, not to the view
            if (local == "ControlTemplate" || local == "DataTemplate" || local == "ItemsPanelTemplate" || local == "Style" || local == "HierarchicalDataTemplate")
                return;
            foreach (var child in e.Elements()) Collect(spc, file, compilation, child, fields, seen, members, classes);
        }

        static INamedTypeSymbol Resolve(Compilation compilation, XName name)
        {
            foreach (string ns in Namespaces(name.NamespaceName))
            {
                foreach (var t in compilation.GetTypesByMetadataName(ns + "." + name.LocalName))
                    if (t.DeclaredAccessibility == Accessibility.Public || SymbolEqualityComparer.Default.Equals(t.ContainingAssembly, compilation.Assembly))
                        return t;
            }
            return null;
        }

        static bool HasMember(INamedTypeSymbol t, string member)
        {
            for (; t != null; t = t.BaseType)
                if (t.GetMembers(member).Length > 0) return true;
            return false;
        }

        static string Id(string name) { return SyntaxFacts.GetKeywordKind(name) != SyntaxKind.None ? "@" + name : name; }
    }
}
