/*
 * Typed, validating reads over a string-keyed dictionary of configuration values that derived
 * classes fill through the protected config field. Almost every getter first calls GetNotNull,
 * which rejects a missing key or a null value, then accepts the target type directly or converts
 * it from a string or other convertible value. Rejected configuration values are logged as
 * warnings and thrown as ArgumentException, with the inner exception attached when a conversion
 * threw. GetStringNullable is the one reader that tolerates absence. CreateInstance builds an
 * object from a configured Type, closing an open generic first and checking the requested
 * interface before activation.
 */
using System;
using System.Collections.Generic;
using Brararia.SchemaRegistry.Serdes.Core.Logging;

namespace Brararia.SchemaRegistry.Serdes.Core.Resolver
{
    public abstract class BaseProperties
    {
        /// <summary>
        /// Static, so one logger serves every derived class, and warnings are logged under
        /// BaseProperties rather than the subclass.
        /// </summary>
        private static readonly ILogger _logger = LoggerFactory.GetLogger(typeof(BaseProperties));
        /// <summary>
        /// Derived classes populate this map. As initialised it uses the default string comparer,
        /// so key lookups are case-sensitive.
        /// </summary>
        protected IDictionary<string, object> config = new Dictionary<string, object>();

        protected BaseProperties() {}

        /// <summary>
        /// Each access returns a new shallow copy, so adding or removing keys on the result leaves
        /// config untouched, though the value objects are shared.
        /// </summary>
        public IDictionary<string, object> Configuration => new Dictionary<string, object>(config);

        /// <summary>
        /// Missing keys and keys present with a null value get separate messages, so the log shows
        /// which case occurred.
        /// </summary>
        private object GetNotNull(string key)
        {
            if (!config.TryGetValue(key, out var value))
            {
                var error = $"Required property '{key}' not found";
                _logger.Warn(error);
                throw new ArgumentException(error);
            }
            if (value == null)
            {
                var error = $"Required property '{key}' has null value";
                _logger.Warn(error);
                throw new ArgumentException(error);
            }
            return value;
        }

        protected string GetString(string key)
        {
            // No conversion is attempted, so a stored int or bool fails here just like any other
            // non-string.
            if (GetNotNull(key) is string value)
            {
                return value;
            }

            var error = $"Property '{key}' is not of type string";
            _logger.Warn(error);
            throw new ArgumentException(error);
        }

        /// <summary>
        /// Missing keys and null values both yield null, but a present value of another type, such
        /// as 5, still throws.
        /// </summary>
        protected string? GetStringNullable(string key)
        {
            if (!config.TryGetValue(key, out var value) || value == null)
            {
                return null;
            }
            if (value is string stringValue)
            {
                return stringValue;
            }

            var error = $"Property '{key}' is not of type string";
            _logger.Warn(error);
            throw new ArgumentException(error);
        }

        protected bool GetBoolean(string key)
        {
            var rawValue = GetNotNull(key);
            if (rawValue is bool booleanValue)
            {
                return booleanValue;
            }
            // bool.TryParse ignores case, so "True" and "false" are accepted, while "1" or "yes"
            // fail.
            if (rawValue is string stringValue)
            {
                if (bool.TryParse(stringValue, out var parsedValue))
                {
                    return parsedValue;
                }

                var parseError = $"Property '{key}' value '{stringValue}' cannot be converted to bool";
                _logger.Warn(parseError);
                throw new ArgumentException(parseError);
            }

            var error = $"Property '{key}' is not of type bool or convertible string";
            _logger.Warn(error);
            throw new ArgumentException(error);
        }

        protected long GetLongNotNull(string key)
        {
            var rawValue = GetNotNull(key);
            // The pattern only matches a boxed long, so a boxed int falls through to
            // Convert.ToInt64 below.
            if (rawValue is long longValue)
            {
                return longValue;
            }
            if (rawValue is string stringValue)
            {
                // A string such as "123" parses to 123, while "1.5" fails and is rejected.
                if (!long.TryParse(stringValue, out var parsedValue))
                {
                    var parseError = $"Property '{key}' string value '{stringValue}' cannot be parsed as a long";
                    _logger.Warn(parseError);
                    throw new ArgumentException(parseError);
                }
                return parsedValue;
            }

            try
            {
                // Covers other numeric types; a double rounds to the nearest even integer, e.g.
                // 2.5 gives 2. Out-of-range or non-convertible values throw, and that exception is
                // wrapped.
                return Convert.ToInt64(rawValue);
            }
            catch (Exception ex)
            {
                var error = $"Property '{key}' is not of type long or convertible value";
                _logger.Warn(error);
                throw new ArgumentException(error, ex);
            }
        }

        protected long GetLongPositive(string key)
        {
            var value = GetLongNotNull(key);
            // Zero is rejected as well, so "0" and "-1" both parse but then fail here.
            if (value <= 0)
            {
                var error = $"Property '{key}' must be greater than 0, but got {value}";
                _logger.Warn(error);
                throw new ArgumentException(error);
            }
            return value;
        }

        protected int GetInt(string key)
        {
            var rawValue = GetNotNull(key);
            if (rawValue is int intValue)
            {
                return intValue;
            }
            if (rawValue is string stringValue)
            {
                if (int.TryParse(stringValue, out var parsedValue))
                {
                    return parsedValue;
                }

                var parseError = $"Property '{key}' value '{stringValue}' cannot be converted to int";
                _logger.Warn(parseError);
                throw new ArgumentException(parseError);
            }
            // A long needs a checked narrowing. For example, 3000000000 exceeds int.MaxValue
            // (2147483647), so the cast overflows and becomes an ArgumentException.
            if (rawValue is long longValue)
            {
                try
                {
                    return checked((int)longValue);
                }
                catch (OverflowException ex)
                {
                    var error = $"Property '{key}' value {longValue} is out of range for int";
                    _logger.Warn(error);
                    throw new ArgumentException(error, ex);
                }
            }

            try
            {
                // Remaining types such as short or double go through Convert.ToInt32.
                return Convert.ToInt32(rawValue);
            }
            catch (Exception ex)
            {
                var error = $"Property '{key}' is not of type int or convertible value";
                _logger.Warn(error);
                throw new ArgumentException(error, ex);
            }
        }

        /// <summary>
        /// Returns a new set in each successful case, so callers may modify it without touching the
        /// stored value.
        /// </summary>
        protected HashSet<T> GetEnumHashSet<T>(string key) where T : struct, Enum
        {
            var rawValue = GetNotNull(key);
            if (rawValue is T singleEnum)
            {
                return new HashSet<T> { singleEnum };
            }
            if (rawValue is string stringValue)
            {
                // Commas are rejected up front because Enum.TryParse would otherwise accept "A,B"
                // and combine the names into a single value.
                if (stringValue.IndexOf(',') >= 0)
                {
                    var error = $"Property '{key}' must be of type {typeof(T).Name}, string, or HashSet<{typeof(T).Name}>. Comma-separated strings are not supported; use HashSet<{typeof(T).Name}> for multiple values.";
                    _logger.Warn(error);
                    throw new ArgumentException(error);
                }
                if (Enum.TryParse<T>(stringValue, ignoreCase: true, out var parsedEnum))
                {
                    // Enum.TryParse also accepts numeric strings, so "42" parses even when no
                    // member has that value; this check rejects it.
                    if (Enum.IsDefined(typeof(T), parsedEnum))
                    {
                        return new HashSet<T> { parsedEnum };
                    }

                    var error = $"Property '{key}' value '{stringValue}' is not a valid {typeof(T).Name} enum value";
                    _logger.Warn(error);
                    throw new ArgumentException(error);
                }

                var parseError = $"Property '{key}' value '{stringValue}' is not a valid {typeof(T).Name} enum value";
                _logger.Warn(parseError);
                throw new ArgumentException(parseError);
            }
            // Only an exact HashSet<T> is accepted; other collections such as List<T> fall through
            // to the type error below.
            if (rawValue is HashSet<T> typedEnumSet)
            {
                if (typedEnumSet.Count == 0)
                {
                    var error = $"Property '{key}' cannot be an empty collection";
                    _logger.Warn(error);
                    throw new ArgumentException(error);
                }

                // The set is copied so later changes on either side stay independent.
                return new HashSet<T>(typedEnumSet);
            }

            var invalidTypeError = $"Property '{key}' must be of type {typeof(T).Name}, string, or HashSet<{typeof(T).Name}>";
            _logger.Warn(invalidTypeError);
            throw new ArgumentException(invalidTypeError);
        }

        protected Type GetType(string key)
        {
            var value = GetNotNull(key);
            if (value is Type typeValue)
            {
                return typeValue;
            }
            if (value is string stringValue)
            {
                // Type.GetType returns null rather than throwing when the name isn't found. Names
                // without an assembly qualifier only resolve for types in the calling assembly or
                // the core library.
                var type = Type.GetType(stringValue);
                if (type == null)
                {
                    var error = $"Property '{key}' could not find type '{stringValue}'";
                    _logger.Warn(error);
                    throw new ArgumentException(error);
                }
                return type;
            }
            var invalidTypeError = $"Property '{key}' must be of type Type or a string representing a fully qualified type name";
            _logger.Warn(invalidTypeError);
            throw new ArgumentException(invalidTypeError);
        }

        private protected System.Security.Cryptography.X509Certificates.X509Certificate2Collection getX509Certificate2Collection(string key)
        {
            if (GetNotNull(key) is System.Security.Cryptography.X509Certificates.X509Certificate2Collection collection)
            {
                // The collection is copied, but the certificate objects inside are the same
                // instances.
                var result = new System.Security.Cryptography.X509Certificates.X509Certificate2Collection();
                result.AddRange(collection);
                return result;
            }

            var error = $"Property '{key}' is not of type X509Certificate2Collection";
            _logger.Warn(error);
            throw new ArgumentException(error);
        }
        /// <summary>
        /// Strings and numbers are read as milliseconds, e.g. "1500" becomes 1.5 seconds.
        /// </summary>
        protected TimeSpan GetTimeSpanNonNegative(string key)
        {
            var value = GetNotNull(key);
            TimeSpan result;
            if (value is TimeSpan timeSpanValue)
            {
                result = timeSpanValue;
            }
            else if (value is string stringValue)
            {
                if (!long.TryParse(stringValue, out var numericValue))
                {
                    var parseError = $"Property '{key}' string value '{stringValue}' cannot be parsed as a long";
                    _logger.Warn(parseError);
                    throw new ArgumentException(parseError);
                }
                result = TimeSpan.FromMilliseconds(numericValue);
            }
            else
            {
                try
                {
                    var numericValue = Convert.ToInt64(value);
                    result = TimeSpan.FromMilliseconds(numericValue);
                }
                catch (Exception ex)
                {
                    // value is non-null here because GetNotNull already rejected null.
                    var error = $"Property '{key}' must be a TimeSpan, number, or string representing milliseconds in the range of [0, long.MaxValue], but got value '{value}' of type {value.GetType().Name}";
                    _logger.Warn(error);
                    throw new ArgumentException(error, ex);
                }
            }
            // This check runs after all three branches, so a TimeSpan value, "-1" and -1 are all
            // rejected the same way.
            if (result < TimeSpan.Zero)
            {
                var error = $"Property '{key}' must be a non-negative duration, but got {result}";
                _logger.Warn(error);
                throw new ArgumentException(error);
            }
            return result;
        }
        /// <summary>
        /// String lookups use the comparer stringMap was built with, so the caller controls case
        /// sensitivity. A value already of type T is returned without consulting the map.
        /// </summary>
        protected T GetEnum<T>(string key, IDictionary<string, T> stringMap) where T : struct, Enum
        {
            // The map is validated before the key is read, so a null map is reported even when the
            // key is missing.
            if (stringMap == null) throw new ArgumentNullException(nameof(stringMap));

            var value = GetNotNull(key);
            if (value is T enumValue)
            {
                return enumValue;
            }
            if (value is string stringValue)
            {
                if (stringMap.TryGetValue(stringValue, out var mappedValue))
                {
                    return mappedValue;
                }

                // The message lists the map's keys so the caller can see the accepted spellings.
                var validValues = string.Join(", ", stringMap.Keys);
                var error = $"Property '{key}' value '{stringValue}' is not a valid {typeof(T).Name} value. Valid values: {validValues}";
                _logger.Warn(error);
                throw new ArgumentException(error);
            }

            var validKeys = string.Join(", ", stringMap.Keys);
            var invalidTypeError = $"Property '{key}' must be of type {typeof(T).Name} or a string. Valid string values: {validKeys}";
            _logger.Warn(invalidTypeError);
            throw new ArgumentException(invalidTypeError);
        }

        /// <summary>
        /// Static and independent of config; callers usually pass a Type obtained through GetType.
        /// </summary>
        private protected static TInterface CreateInstance<TInterface>(Type instanceType, Type[]? typeArguments, string instanceDescription)
        {
            if (instanceType == null) throw new ArgumentNullException(nameof(instanceType));

            // For example, typeof(List<>) with typeArguments { typeof(string) } becomes
            // List<string>. For a closed type, typeArguments is ignored.
            if (instanceType.IsGenericTypeDefinition)
            {
                if (typeArguments == null)
                {
                    throw new ArgumentNullException(nameof(typeArguments), "typeArguments must be provided when instanceType is an open generic type definition");
                }
                instanceType = instanceType.MakeGenericType(typeArguments);
            }

            // Checking assignability before activation gives a clear message instead of an
            // InvalidCastException after construction.
            if (!typeof(TInterface).IsAssignableFrom(instanceType))
            {
                var error = $"Type '{instanceType}' does not implement {typeof(TInterface)}";
                _logger.Warn(error);
                throw new ArgumentException(error);
            }

            try
            {
                // Activator.CreateInstance(Type) needs a public parameterless constructor. Both a
                // missing constructor and a constructor that throws are wrapped in an
                // ArgumentException naming instanceDescription.
                return (TInterface)Activator.CreateInstance(instanceType)!;
            }
            catch (Exception ex)
            {
                var error = $"Failed to create {instanceDescription} of type '{instanceType}'";
                _logger.Warn(error);
                throw new ArgumentException(error, ex);
            }
        }
    }
}
