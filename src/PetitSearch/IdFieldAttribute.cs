/*
 * Marker attribute choosing a document's id property, ahead of any name ending in "id".
 */
using System;

namespace PetitSearch
{
    public class IdFieldAttribute : Attribute
    {
    }
}
