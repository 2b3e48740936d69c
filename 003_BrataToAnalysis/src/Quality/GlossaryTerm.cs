/*
 * Glossary entry in which only Id and Span go into System.Text.Json output, while Term, Definition
 * and IsSelected are left out.
 */
using BrataTo.Analysis.Terms;
using System;
using System.Text.Json.Serialization;

namespace BrataTo.Analysis.Quality
{
    public class GlossaryTerm
    {

        public Guid Id { get; set; }
        public Span Span { get; set; }

        [JsonIgnore]
        public string Term { get; set; }

        [JsonIgnore]
        public string Definition { get; set; }

        [JsonIgnore]
        public bool IsSelected { get; set; }
    }
}
