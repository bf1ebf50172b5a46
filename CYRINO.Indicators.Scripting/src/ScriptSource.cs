/*
 * Turns an indicator script into compilable C#. Top-level statements, or a single bare expression
 * wrapped in a Plot call, become the Compute body of a sealed Indicator subclass. Other
 * declarations follow the class in the same generated namespace, while extern aliases and usings
 * are copied ahead of it. Each copied piece gets a #line directive and column padding, so errors
 * point back to the author's file.
 */
using System.Linq;
using System.Text;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Text;
using CYRINO.Contracts.Constants;

namespace CYRINO.Indicators.Scripting;

internal static class ScriptSource{
    public static CSharpParseOptions ParseOptions { get; } = new(LanguageVersion.Latest, DocumentationMode.None);

    /// <summary>
    /// Adds one global using per configured namespace, plus a static using of Script so its members
    /// need no qualification.
    /// </summary>
    public static SyntaxTree GlobalUsings { get; } = Parse(string.Concat(
        IndicatorConstants.ScriptUsings.Select(x => $"global using {x};\n"))
        + "global using static CYRINO.Indicators.Sdk.Script;\n", "GlobalUsings.g.cs");

    public const string GeneratedNamespace = "CYRINO.Indicators.Scripts";
    public const string GeneratedClassName = "GeneratedIndicator";

    /// <summary>
    /// A bare call to one of these is left as a statement rather than wrapped in Plot.
    /// </summary>
    private static readonly HashSet<string> AuthoringMethods = ["Plot", "Histogram", "Band", "Markers", "Level"];

    public static SyntaxTree Parse(string text, string path)
    => CSharpSyntaxTree.ParseText(SourceText.From(text, Encoding.UTF8), ParseOptions, path);

    /// <summary>Returns the source tree plus the fully qualified name of the Indicator subclass to load.</summary>
    public static (SyntaxTree Tree, string? MainClass) Build(string fileName, string source, string namespaceSuffix){
        var tree = Parse(source, fileName);
        var root = tree.GetCompilationUnitRoot();

        var expression = GetSingleExpression(source, root);
        var globals = root.Members.OfType<GlobalStatementSyntax>().ToList();
        // A file holding only declarations, such as a lone class, gets no generated class and no
        // main class name.
        if (expression == null && globals.Count == 0) return (tree, null);

        var text = tree.GetText();
        // For MyTrend.cs this gives MyTrend, which becomes the indicator's Name and its plot
        // title.
        var className = Path.GetFileNameWithoutExtension(fileName);
        var generatedNamespace = GeneratedNamespace + "." + namespaceSuffix;

        //the generated code uses #line so runtime exceptions point back at the user's file
        var output = new StringBuilder();
        foreach (var extern_ in root.Externs) AppendMapped(output, text, fileName, extern_);
        foreach (var using_ in root.Usings) AppendMapped(output, text, fileName, using_);

        output.Append("#line default\n");
        output.Append($"namespace {generatedNamespace}\n{{\n");
        output.Append($"public sealed class {GeneratedClassName} : global::CYRINO.Indicators.Sdk.Indicator\n{{\n");
        output.Append($"public {GeneratedClassName}() {{ Name = {SymbolDisplay.FormatLiteral(className, true)}; }}\n");
        output.Append("protected override void Compute()\n{\n");

        if (expression is not null){
            //eg `EMA(20)` on its own line becomes `Plot("...", EMA(20));`
            var (text_, offset) = expression.Value;
            var mapped = text.Lines.GetLinePosition(offset);
            output.Append($"#line {mapped.Line + 1} \"{fileName}\"\n");
            output.Append(new string(' ', mapped.Character));
            output.Append($"Plot({SymbolDisplay.FormatLiteral(className, true)}, {text_});\n");
        } else
            foreach (var global in globals) AppendMapped(output, text, fileName, global);

        // Closes Compute and the generated class; the namespace stays open for the remaining
        // declarations.
        output.Append("#line default\n}\n}\n");

        //other declarations (eg classes) go into the namespace, outside the generated class
        foreach (var member in root.Members.Where(x => x is not GlobalStatementSyntax))
            AppendMapped(output, text, fileName, member);

        output.Append("#line default\n}\n");

        // With suffix a1, the returned name is CYRINO.Indicators.Scripts.a1.GeneratedIndicator.
        return (Parse(output.ToString(), fileName), generatedNamespace + "." + GeneratedClassName);
    }

    /// <summary>Returns the expression's text and offset if the source is a single expression to plot.</summary>
    private static (string Text, int Offset)? GetSingleExpression(string source, CompilationUnitSyntax root){
        if (root.Members.Any(x => x is not GlobalStatementSyntax)) return null;

        //usings come before the expression, so chop them off the raw text
        var end = root.Usings.Count > 0 ? root.Usings[^1].Span.End : 0;
        var text = source[end..].Trim();
        if (text.EndsWith(';')) text = text[..^1].TrimEnd();
        if (text.Length == 0) return null;

        var expression = SyntaxFactory.ParseExpression(text, options: ParseOptions);
        if (expression.ContainsDiagnostics) return null;
        // The expression must span the whole text, so any trailing second statement rejects it,
        // and assignments stay statements.
        if (expression.FullSpan.Length != text.Length || expression is AssignmentExpressionSyntax) return null;
        if (expression is InvocationExpressionSyntax { Expression: IdentifierNameSyntax { Identifier.Text: var method } }
            && AuthoringMethods.Contains(method)) return null;

        // The offset is where the trimmed text starts in the source, plus the expression's start
        // within it.
        return (expression.ToString(), Math.Max(0, source.IndexOf(text, end, StringComparison.Ordinal)) + expression.SpanStart);
    }

    /// <summary>
    /// Copies only the node's span, without surrounding trivia, at its original line and column.
    /// </summary>
    private static void AppendMapped(StringBuilder output, SourceText text, string fileName, SyntaxNode node){
        var mapped = text.Lines.GetLinePosition(node.SpanStart);
        output.Append($"#line {mapped.Line + 1} \"{fileName}\"\n");

        //pad to the node's column so runtime exceptions underline the right characters
        output.Append(new string(' ', mapped.Character));
        output.Append(text.ToString(node.Span));
        output.Append('\n');
    }
}
