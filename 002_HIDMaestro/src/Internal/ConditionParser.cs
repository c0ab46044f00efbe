using System;
using System.Globalization;
using System.Linq;
using HIDMaestro.Internal.Programs;

namespace HIDMaestro.Internal;

// `a == 1 && b != 2 || c & 0x40 || mode in 1,2`. `&&` binds tighter than `||`. A term compares
// one register against hex constants, tests it under a hex mask, or tests a bare register
// (optionally negated with '!') against zero.
//
// A form error reported by ProgramForm.CheckCondition is rethrown against the authored text of
// the offending disjunct or term.
internal static class ConditionParser
{
    public static Condition Parse(ConditionText c, RegisterTable regs, string path)
    {
        // A negative NullTerm means no term is null; otherwise it indexes the null term within the
        // path.
        if (c.NullTerm >= 0)
            throw new FormException($"{path}[{c.NullTerm}]", "the term is null");
        return Parse(c.Text, regs, path);
    }

    public static Condition Parse(string text, RegisterTable regs, string path)
    {
        if (string.IsNullOrWhiteSpace(text))
            throw new FormException(path, "the condition is empty");
        var dnf = new System.Collections.Generic.List<Term[]>();
        // Splitting on || first and then each piece on && is what makes && bind tighter.
        // Parentheses are not recognised.
        string[] disjuncts = text.Split("||");
        for (int i = 0; i < disjuncts.Length; i++)
        {
            var conj = new System.Collections.Generic.List<Term>();
            string[] terms = disjuncts[i].Split("&&");
            for (int j = 0; j < terms.Length; j++) conj.Add(ParseTerm(terms[j].Trim(), regs, path));
            dnf.Add(conj.ToArray());
        }
        var condition = new Condition(dnf.ToArray());
        // Check the form here, so an error can be reported against the authored text.
        try
        {
            ProgramForm.CheckCondition(path, condition, regs.Bits);
        }
        catch (FormException ex) when (ex.Path.StartsWith(path + "[", StringComparison.Ordinal))
        {
            // The error path indexes the DNF as [disjunct] or [disjunct][term]; map it back to
            // the authored disjunct or term text.
            string rest = ex.Path[path.Length..];
            int bracket = rest.IndexOf(']');
            // NumberStyles.None accepts digits only, which fits the bare index inside the
            // brackets.
            int dnfTerm = int.Parse(rest.AsSpan(1, bracket - 1), NumberStyles.None,
                CultureInfo.InvariantCulture);
            string offending = disjuncts[dnfTerm].Trim();
            if (rest.Length > bracket + 1 && rest[bracket + 1] == '[')
            {
                int close = rest.IndexOf(']', bracket + 1);
                // Re-splitting on && gives the same order the terms were parsed in, so the DNF
                // term index selects the authored term.
                string inner = disjuncts[dnfTerm].Split("&&")[int.Parse(
                    rest.AsSpan(bracket + 2, close - bracket - 2), NumberStyles.None,
                    CultureInfo.InvariantCulture)];
                offending = inner.Trim();
            }
            throw new FormException(path, $"'{offending}': {ex.Reason}", ex);
        }
        return condition;
    }

    private static Term ParseTerm(string s, RegisterTable regs, string path)
    {
        if (s.Length == 0)
            throw new FormException(path, "a term is empty");
        int i;
        // The > 0 test requires a register name before the operator. Forms are tried in this
        // order, and the first operator found decides how the term is read.
        if ((i = s.IndexOf("!=", StringComparison.Ordinal)) > 0)
        {
            int bit = Index(s[..i]); return new Term(bit, regs.WidthMask(bit), Hex(s[(i + 2)..]), true, null);
        }
        if ((i = s.IndexOf("==", StringComparison.Ordinal)) > 0)
        {
            int bit = Index(s[..i]); return new Term(bit, regs.WidthMask(bit), Hex(s[(i + 2)..]), false, null);
        }
        // A single & is a mask test. The mask takes the place of the width mask, and the term is
        // flagged like != against 0.
        if ((i = s.IndexOf('&')) > 0) return new Term(Index(s[..i]), Hex(s[(i + 1)..]), 0, true, null);
        if ((i = s.IndexOf(" in ", StringComparison.Ordinal)) > 0)
        {
            int idx = Index(s[..i]);
            uint[] set = s[(i + 4)..].Split(',').Select(Hex).ToArray();
            // The register's width mask rides on the term together with the value set.
            return new Term(idx, regs.WidthMask(idx), 0, false, set);
        }
        if (s[0] == '!')
        {
            int bit = Index(s[1..]); return new Term(bit, regs.WidthMask(bit), 0, false, null);
        }
        int plain = Index(s);
        return new Term(plain, regs.WidthMask(plain), 0, true, null);

        int Index(string name)
        {
            int at = regs.IndexOf(name.Trim());
            // Names are trimmed because splitting leaves the spaces around operators in place.
            if (at < 0) throw new FormException(path, $"'{name.Trim()}' is not a register protocol.state declares");
            return at;
        }
        uint Hex(string v)
        {
            if (!ModelText.TryParseHex(v, out uint n))
                throw new FormException(path, $"\"{v.Trim()}\" in '{s}' is not hex");
            return n;
        }
    }
}
