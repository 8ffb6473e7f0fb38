/*
 * Builds, through reflection over TDocument's public properties, the schema the index works from.
 * The schema holds a string getter for the id property and one text accessor per (property,
 * analyzer) pair for string and string-sequence properties. It also holds one feature accessor for
 * each double property that carries a FeatureAttribute. Initialize is the entry point: it selects
 * the id property, creates getters as open-instance delegates, and passes the accessor lists to
 * the private constructor. The constructor derives the text field names, the feature list and the
 * analyzer lookup from those lists.
 */
using PetitSearch.Analysis;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace PetitSearch
{
    internal class DocumentPropertyContainer<TDocument>
    {
        /// <summary>
        /// Getter of the property picked by GetIdProperty. That property is left out of the text
        /// fields.
        /// </summary>
        internal Func<TDocument, string> GetId { get; }

        internal IList<FieldAccessor<TDocument, string>> TextPropertiesAccessors { get; }
        internal IList<FieldAccessor<TDocument, IEnumerable<string>>> TextArrayPropertiesAccessors { get; }

        internal IList<FeatureFieldAccessor<TDocument>> FeaturePropertiesAccessors { get; }

        internal string[] AllTextFields { get; }

        internal Feature[] AllFeatureFields { get; }

        internal Dictionary<string, IAnalyzer> AnalyzerByField { get; }

        private DocumentPropertyContainer(Func<TDocument, string> getId, IList<FieldAccessor<TDocument, string>> textPropertiesAccessors, IList<FieldAccessor<TDocument, IEnumerable<string>>> textArrayPropertiesAccessors, IList<FeatureFieldAccessor<TDocument>> featureProperties)
        {
            GetId = getId;

            TextPropertiesAccessors = textPropertiesAccessors;
            TextArrayPropertiesAccessors = textArrayPropertiesAccessors;
            FeaturePropertiesAccessors = featureProperties;

            // Holds internal names such as "Title.Default", not property names. Union drops
            // repeated names.
            AllTextFields = textPropertiesAccessors.Select(x => x.FieldName).Union(textArrayPropertiesAccessors.Select(x => x.FieldName)).ToArray();
            // Mirrors FeaturePropertiesAccessors in the same order, keeping only the names.
            AllFeatureFields = featureProperties.Select(x => new Feature { FeatureName = x.FeatureName }).ToArray();

            var allTextPropAccessors = TextPropertiesAccessors.Select(x => Tuple.Create(x.FieldName, x.Analyzer));
            var allTextArrayPropAccessors = TextArrayPropertiesAccessors.Select(x => Tuple.Create(x.FieldName, x.Analyzer));
            // Keyed by internal field name. ToDictionary throws ArgumentException if two different
            // analyzers end up under one internal name.
            AnalyzerByField = allTextPropAccessors.Union (allTextArrayPropAccessors).ToDictionary (x => x.Item1, x => x.Item2);
        }

        internal IAnalyzer GetNewAnalyzerForField(string fieldName)
        {
            // Asks the factory for an analyzer by the registered analyzer's name. An unknown
            // internal field name throws KeyNotFoundException.
            return AnalyzerFactory.GetAnalyser (AnalyzerByField[fieldName].GetName());
        }

        internal static DocumentPropertyContainer<TDocument> Initialize()
        {
            var type = typeof(TDocument);
            var properties = type.GetProperties();

            var idProperty = GetIdProperty(properties);

            // Delegate creation throws ArgumentException unless the id property's getter returns
            // string.
            var getId = (GetPropertyInfoAndDelegate<string> (idProperty.Name)).Item2;

            // Every public string property except the id becomes a text field, once per analyzer
            // on it.
            var textPropertiesAccessors = properties
                .Where (x => x.PropertyType == typeof (string) && x != idProperty)
                .Select (x => CreateFieldAccessors<string> (x.Name))
                .SelectMany (x => x)
                .ToList();

            // Matches any property whose type is assignable to IEnumerable<string>, such as
            // string[] or List<string>.
            var textArrayPropertiesAccessors = properties
                .Where (x => typeof (IEnumerable<string>).IsAssignableFrom (x.PropertyType))
                .Select (x => CreateFieldAccessors<IEnumerable<string>> (x.Name))
                .SelectMany (x => x)
                .ToList();

            // Only double properties qualify. Those without a FeatureAttribute yield nothing and
            // are not features.
            List<FeatureFieldAccessor<TDocument>> featureFieldAccessors = properties
                .Where (x => x.PropertyType == typeof (double))
                .Select (x => CreateFeatureFieldAccessors(x.Name))
                .SelectMany (x => x)
                .ToList();

            return new DocumentPropertyContainer<TDocument> (getId, textPropertiesAccessors, textArrayPropertiesAccessors, featureFieldAccessors);
        }

        /// <summary>
        /// Works in two tiers. Properties with IdFieldAttribute win, and more than one of them
        /// throws. Otherwise a single property whose name ends in "id" in any casing is used:
        /// "UserId" and "Guid" both match. Attributed properties never count as probable ones. Two
        /// or more probable ones, or none at all, throw InvalidDocumentSchemaException.
        /// </summary>
        private static PropertyInfo GetIdProperty (PropertyInfo[] properties)
        {
            var idProperties = new List<PropertyInfo>();
            var probableIdProperties = new List<PropertyInfo>();
            foreach (var property in properties)
            {
                var idAttributes = property.GetCustomAttributes (typeof (IdFieldAttribute), false);
                if (idAttributes.Length > 0)
                    idProperties.Add (property);
                else if (property.Name.ToLowerInvariant().EndsWith ("id"))
                    probableIdProperties.Add (property);
            }

            if (idProperties.Count > 1)
                throw new InvalidDocumentSchemaException("A document can only have one IdField attribute. Offending fields: " + string.Join(", ", idProperties.Select (x => x.Name)));

            if (idProperties.Count == 1)
                return idProperties[0];

            if (probableIdProperties.Count > 1)
                throw new InvalidDocumentSchemaException("A document can only have one IdField attribute. Offending fields: " + string.Join(", ", probableIdProperties.Select(x => x.Name)));

            if (probableIdProperties.Count == 1)
                return probableIdProperties[0];

            throw new InvalidDocumentSchemaException("No Id field found for document " + typeof(TDocument).Name);
        }

        private static string BuildInternalFieldName(string publicFieldName, string analyzer)
        {
            // Example: "Title" with analyzer "Default" gives "Title.Default".
            return publicFieldName + "." + analyzer;
        }

        private static IEnumerable<FeatureFieldAccessor<TDocument>> CreateFeatureFieldAccessors(string publicFieldName)
        {
            var propertyInfoAndGetDelegate = GetPropertyInfoAndDelegate<double> (publicFieldName);
            var propertyInfo = propertyInfoAndGetDelegate.Item1;
            var getDelegate = propertyInfoAndGetDelegate.Item2;

            // Only the first FeatureAttribute is used, so each property yields zero or one
            // accessor, always with isNormalized false.
            var attributes = propertyInfo.GetCustomAttributes<FeatureAttribute>().ToArray();
            if (attributes.Length == 0)
                yield break;

            var featureAttribute = attributes.First();
            yield return new FeatureFieldAccessor<TDocument> (publicFieldName, getDelegate, featureAttribute.DefaultValue, isNormalized: false, featureAttribute.AcceptNegative);
        }

        private static IEnumerable<FieldAccessor<TDocument, TReturnType>> CreateFieldAccessors<TReturnType>(string publicFieldName)
        {
            var propertyInfoAndGetDelegate = GetPropertyInfoAndDelegate<TReturnType>(publicFieldName);
            var propertyInfo = propertyInfoAndGetDelegate.Item1;
            var getDelegate = propertyInfoAndGetDelegate.Item2;

            // Each analyzer becomes its own accessor, all sharing the same getter.
            var analyzers = GetAnalyzers(propertyInfo);

            for (int i = 0; i < analyzers.Length; ++i)
            {
                var analyzer = analyzers[i];
                var internalFieldName = BuildInternalFieldName(publicFieldName, analyzer.GetName());
                yield return new FieldAccessor<TDocument, TReturnType> (internalFieldName, getDelegate, analyzer);
            }
        }

        private static Tuple<PropertyInfo, Func<TDocument, TReturnType>> GetPropertyInfoAndDelegate<TReturnType>(string publicFieldName)
        {
            var documentType = typeof(TDocument);
            var propertyInfo = documentType.GetProperty(publicFieldName);
            if (propertyInfo == null)
                throw new InvalidOperationException("PropertyInfo null for field " + publicFieldName);

            var getMethodInfo = GetGetterMethodInfo(publicFieldName, propertyInfo);
            // The null target with an instance getter makes an open-instance delegate, so the
            // document is passed as the argument at each call.
            var getDelegate = Delegate.CreateDelegate(typeof(Func<TDocument, TReturnType>), null, getMethodInfo);
            return Tuple.Create(propertyInfo, (Func<TDocument, TReturnType>)getDelegate);
        }

        private static IAnalyzer[] GetAnalyzers(MemberInfo propertyInfo)
        {
            // Analyzer names from every AnalyzersAttribute on the property are flattened in order
            // and resolved through the factory.
            var analyzers = propertyInfo.GetCustomAttributes<AnalyzersAttribute>()
                        .Select(x => x).Select(x => x.Names)
                        .SelectMany(names => names)
                        .Select(AnalyzerFactory.GetAnalyser).ToArray();

            if (analyzers.Length == 0)
                return [AnalyzerFactory.GetAnalyser("Default")];

            return analyzers;
        }

        private static MethodInfo GetGetterMethodInfo(string fieldName, PropertyInfo propertyInfo)
        {
            // GetGetMethod() without arguments returns only a public getter, so non-public or
            // missing getters lead to the exception.
            var getMethodInfo = propertyInfo.GetGetMethod();
            if (getMethodInfo == null)
                throw new InvalidOperationException($"The property '{fieldName}' in '{typeof(TDocument).Name}' requires a getter.");

            return getMethodInfo;
        }
    }
}
