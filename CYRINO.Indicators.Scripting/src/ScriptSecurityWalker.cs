/*
 * Walks an indicator script's syntax with its semantic model and collects a diagnostic for
 * anything the script may not use. Expressions, attributes and using directives are bound to
 * symbols and checked against banned namespace prefixes and banned type names. Generic arguments,
 * array elements, containing types and member types are followed to reach those names. Some syntax
 * forms, such as unsafe, lock and await, are flagged by node kind alone. Each name is reported at
 * most once per line.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using CYRINO.Contracts.Dtos.Indicators;

namespace CYRINO.Indicators.Scripting;

/// <summary>
/// Node depth means tokens and trivia are never visited, so comments and preprocessor directives
/// are not inspected here.
/// </summary>
internal sealed class ScriptSecurityWalker(SemanticModel model) : CSharpSyntaxWalker(SyntaxWalkerDepth.Node){
    public List<IndicatorDiagnosticDto> Diagnostics { get; } = [];

    /// <summary>
    /// Keyed by 1-based line and reported name, so two uses of System.Console on one line give one
    /// diagnostic, while a use on another line is reported again.
    /// </summary>
    private readonly HashSet<(int Line, string Name)> _reported = [];

    /// <summary>
    /// Matched as whole dotted segments: System.IO covers System.IO.Compression but not System.IOx.
    /// </summary>
    private static readonly (string Prefix, string Reason)[] BannedNamespaces =
    [
        ("System.IO", "files"),
        ("System.Net", "network"),
        ("System.Reflection", "reflection"),
        ("System.Runtime", "runtime internals and native code"),
        ("System.Threading", "threads and tasks"),
        ("System.Diagnostics", "processes and diagnostics"),
        ("System.Security", "security APIs"),
        ("System.Resources", "resources"),
        ("System.Timers", "timers"),
        ("System.CodeDom", "code generation"),
        ("Microsoft.Win32", "the Windows registry"),
        ("Internal", "runtime internals")
    ];

    /// <summary>
    /// Keys are fully qualified names with no global:: prefix and no generic arguments, which is
    /// the form GetBannedType builds before looking them up.
    /// </summary>
    private static readonly Dictionary<string, string> BannedTypes = new()
    {
        ["System.Environment"] = "the environment", ["System.AppDomain"] = "the app domain",
        ["System.AppContext"] = "the app context", ["System.Activator"] = "reflection",
        ["System.Type"] = "reflection", ["System.TypedReference"] = "runtime internals",
        ["System.ArgIterator"] = "runtime internals", ["System.RuntimeTypeHandle"] = "reflection",
        ["System.RuntimeMethodHandle"] = "reflection", ["System.RuntimeFieldHandle"] = "reflection",
        ["System.ModuleHandle"] = "reflection", ["System.Delegate"] = "reflection", ["System.MulticastDelegate"] = "reflection",
        ["System.GC"] = "the garbage collector", ["System.Console"] = "the console", ["System.Buffer"] = "raw memory"
    };

    /// <summary>
    /// Checks run before base.Visit, so every descendant is still walked, and one node can be both
    /// symbol-checked and syntax-checked.
    /// </summary>
    public override void Visit(SyntaxNode? node){
        if (node == null) return;

        switch (node){
            case ExpressionSyntax expression: CheckExpression(expression); break;
            case AttributeSyntax attribute: CheckSymbol(attribute, model.GetSymbolInfo(attribute).Symbol); break;
            case UsingDirectiveSyntax { Name: { } name }: CheckSymbol(name, model.GetSymbolInfo(name).Symbol); break;
        }

        if (GetBannedSyntax(node) is { } syntax)
            Report(node, syntax, $"{syntax} can't be used in an indicator script.");

        base.Visit(node);
    }

    /// <summary>
    /// Candidate symbols are checked too, so a call that fails overload resolution still cannot
    /// hide a banned member; the converted type catches implicit conversions to a banned type.
    /// </summary>
    private void CheckExpression(ExpressionSyntax expression){
        var info = model.GetSymbolInfo(expression);
        CheckSymbol(expression, info.Symbol);
        foreach (var candidate in info.CandidateSymbols) CheckSymbol(expression, candidate);

        var type = model.GetTypeInfo(expression);
        CheckSymbol(expression, type.Type);
        CheckSymbol(expression, type.ConvertedType);
    }

    private void CheckSymbol(SyntaxNode node, ISymbol? symbol){
        if (symbol == null) return;
        if (GetBannedReason(symbol) is { } reason)
            Report(node, reason.Name, $"'{reason.Name}' can't be used in an indicator script ({reason.Why}).");
    }

    /// <summary>
    /// The mapped span follows #line directives, so positions point into the author's file, and
    /// both line and column are shifted to 1-based.
    /// </summary>
    private void Report(SyntaxNode node, string name, string message){
        var span = node.GetLocation().GetMappedLineSpan();
        var line = span.StartLinePosition.Line + 1;
        if (!_reported.Add((line, name))) return;

        Diagnostics.Add(new IndicatorDiagnosticDto
        {
            Line = line, Column = span.StartLinePosition.Character + 1, Message = message
        });
    }

    /// <summary>
    /// Namespaces, types, extern methods, members of banned types, then the member's own type are
    /// tested in that order. For example, Environment.Exit has containing type System.Environment
    /// and yields ("System.Environment.Exit", "the environment").
    /// </summary>
    private static (string Name, string Why)? GetBannedReason(ISymbol symbol){
        if (symbol is INamespaceSymbol ns)
            return GetBannedNamespace(ns) is { } nsReason ? (ns.ToDisplayString(), nsReason) : null;

        if (symbol is ITypeSymbol type) return GetBannedType(type);

        //extern methods call straight into native code
        if (symbol is IMethodSymbol { IsExtern: true } handle) return (handle.Name, "native code");

        //an extension method called as `x.Method()` is checked as the static method it was declared as
        if (symbol is IMethodSymbol { ReducedFrom: { } original }) symbol = original;

        //something inside a banned type (eg a method) is banned too
        if (symbol.ContainingType is { } container && GetBannedType(container) is { } typeReason)
            return (typeReason.Name + "." + symbol.Name, typeReason.Why);

        return symbol switch
        {
            IMethodSymbol method => GetBannedType(method.ReturnType),
            IPropertySymbol property => GetBannedType(property.Type),
            IFieldSymbol field => GetBannedType(field.Type),
            ILocalSymbol local => GetBannedType(local.Type),
            IParameterSymbol parameter => GetBannedType(parameter.Type),
            _ => null
        };
    }

    /// <summary>
    /// Array elements are unwrapped and generic arguments are checked first. For
    /// List&lt;System.IO.File&gt;, the argument File lies in System.IO and yields
    /// ("System.IO.File", "files").
    /// </summary>
    private static (string Name, string Why)? GetBannedType(ITypeSymbol? type){
        switch (type){
            case null: return null;
            case IArrayTypeSymbol array: return GetBannedType(array.ElementType);
            case IPointerTypeSymbol or IFunctionPointerTypeSymbol:
                return ("pointers", "unsafe code");
            case IDynamicTypeSymbol:
                return ("dynamic", "late binding");
        }

        //List<Thread> is a List, but Thread is what the script is really reaching for
        if (type is INamedTypeSymbol { TypeArguments: var arguments })
            foreach (var argument in arguments)
                if (GetBannedType(argument) is { } inner) return inner;

        // Walks outward through containing types, testing the namespace only at the outermost
        // type.
        for (var current = type; current != null; current = current.ContainingType){
            // Split('<') drops generic parameters, so List<T> is looked up as
            // System.Collections.Generic.List.
            var name = current.OriginalDefinition.ToDisplayString(SymbolDisplayFormat.FullyQualifiedFormat
                    .WithGlobalNamespaceStyle(SymbolDisplayGlobalNamespaceStyle.Omitted))
                .Split('<')[0];
            if (BannedTypes.TryGetValue(name, out var why)) return (name, why);
            if (current.ContainingType == null && current.ContainingNamespace is { } ns && GetBannedNamespace(ns) is { } nsReason)
                return (name, nsReason);
        }

        return null;
    }

    /// <summary>
    /// The global namespace is never banned, and the comparisons are ordinal and case-sensitive.
    /// </summary>
    private static string? GetBannedNamespace(INamespaceSymbol ns){
        if (ns.IsGlobalNamespace) return null;
        var name = ns.ToDisplayString();
        foreach (var (prefix, reason) in BannedNamespaces)
            if (name == prefix || name.StartsWith(prefix + ".", StringComparison.Ordinal)) return reason;
        return null;
    }

    /// <summary>
    /// The first matching arm wins, so a method that is both unsafe and async is reported as an
    /// extern or unsafe member; the label also serves as the dedupe key.
    /// </summary>
    private static string? GetBannedSyntax(SyntaxNode node) => node switch
    {
        UnsafeStatementSyntax => "unsafe",
        FixedStatementSyntax => "fixed",
        PointerTypeSyntax or FunctionPointerTypeSyntax => "Pointers",
        LockStatementSyntax => "lock",
        DestructorDeclarationSyntax => "A finalizer",
        MakeRefExpressionSyntax => "__makeref",
        RefTypeExpressionSyntax => "__reftype",
        RefValueExpressionSyntax => "__refvalue",
        ExternAliasDirectiveSyntax => "extern alias",
        AwaitExpressionSyntax => "await",

        MemberDeclarationSyntax { Modifiers: var modifiers } when modifiers.Any(SyntaxKind.ExternKeyword) || modifiers.Any(SyntaxKind.UnsafeKeyword) => "An extern or unsafe member",
        LocalFunctionStatementSyntax { Modifiers: var modifiers } when modifiers.Any(SyntaxKind.ExternKeyword) || modifiers.Any(SyntaxKind.UnsafeKeyword) || modifiers.Any(SyntaxKind.AsyncKeyword) => "An extern, unsafe or async function",
        MethodDeclarationSyntax { Modifiers: var modifiers } when modifiers.Any(SyntaxKind.AsyncKeyword) => "An async method",
        _ => null
    };
}
