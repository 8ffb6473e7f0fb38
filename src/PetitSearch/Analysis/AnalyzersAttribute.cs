/*
 * Attribute that keeps the analyzer names passed to its constructor, as the given array.
 */
using System;

namespace PetitSearch.Analysis
{
    public class AnalyzersAttribute : Attribute
    {
        public AnalyzersAttribute(params string[] names)
        {
            Names = names;
        }

        public string[] Names { get; }
    }
}
