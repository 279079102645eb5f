/*
 * ValidationHelper<T> pairs a value with a list of failure results. Each check extension appends a
 * failure when its condition does not hold and returns the helper, so checks chain and never stop
 * early. Validate then merges all recorded messages. CompositeValidator and ValidateAll gather the
 * failing messages of many IValidatable items and merge them through ToValidationResult.
 * HashCodeHelper combines hash codes with a 17/37 scheme, and CopyAll copies non-null items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZenmeTix.Helpers;

namespace ZenmeTix.Utility
{
    public static class ValidationHelper
    {
        public static ValidationHelper<int> Initialize(int value)
        {
            return new ValidationHelper<int>(value);
        }

        public static ValidationHelper<int> IsGreaterThanOrEqualTo(this ValidationHelper<int> helper, int limit, string messageOverride = null, string limitFormat = "N0")
        {
            if (helper.Value < limit)
            {
                // With the default "N0" format, a limit of 1000 gives "Must be ≥ 1,000" in an
                // en-US culture, since ToString uses the current culture.
                helper.Validations.Add(new ValidationResult(false, messageOverride ?? $"Must be ≥ {limit.ToString(limitFormat)}"));
            }

            return helper;
        }

        public static ValidationHelper<int> IsLessThanOrEqualTo(this ValidationHelper<int> helper, int limit, string messageOverride = null, string limitFormat = "N0")
        {
            if (helper.Value > limit)
            {
                helper.Validations.Add(new ValidationResult(false, messageOverride ?? $"Must be ≤ {limit.ToString(limitFormat)}"));
            }

            return helper;
        }

        public static ValidationHelper<string> Initialize(string value)
        {
            return new ValidationHelper<string>(value);
        }

        /// <summary>
        /// The label is passed as the message override, so when given it replaces the whole "Cannot
        /// be empty" text.
        /// </summary>
        public static ValidationResult IsNotNullOrWhiteSpace(string value, string label = null)
        {
            return ValidationHelper.Initialize(value)
                .IsNotNullOrWhiteSpace(label)
                .Validate();
        }

        public static ValidationHelper<string> IsNotNullOrWhiteSpace(this ValidationHelper<string> helper, string messageOverride = null)
        {
            if (String.IsNullOrWhiteSpace(helper.Value))
            {
                helper.Validations.Add(new ValidationResult(false, messageOverride ?? "Cannot be empty"));
            }

            return helper;
        }

        /// <summary>
        /// Unlike the int and string overloads, this one is an extension, so it can be written as
        /// 3.5.Initialize().
        /// </summary>
        public static ValidationHelper<double> Initialize(this double value)
        {
            return new ValidationHelper<double>(value);
        }

        public static ValidationHelper<double> ReplaceNanWith(this ValidationHelper<double> helper, double replacement)
        {
            if (Double.IsNaN(helper.Value))
            {
                // A new helper is needed because Value is read-only. Failures recorded before this
                // call are carried over, and later checks see the replacement value. Callers must
                // continue with the returned helper; a non-NaN value returns the same instance.
                var temp = new ValidationHelper<double>(replacement);
                temp.Validations.AddRange(helper.Validations);
                return temp;
            }

            return helper;
        }

        public static ValidationResult IsPositiveOrZero(double value)
        {
            return ValidationHelper.Initialize(value)
                .IsNotNan()
                .IsGreaterThanOrEqualTo(0, null, "N0")
                .Validate();
        }

        public static ValidationHelper<double> IsNotNan(this ValidationHelper<double> helper, string messageOverride = null)
        {
            if (Double.IsNaN(helper.Value))
            {
                helper.Validations.Add(new ValidationResult(false, messageOverride ?? "Cannot be NaN"));
            }

            return helper;
        }

        public static ValidationHelper<double> IsNotInfinity(this ValidationHelper<double> helper, string messageOverride = null)
        {
            if (Double.IsInfinity(helper.Value))
            {
                helper.Validations.Add(new ValidationResult(false, messageOverride ?? "Cannot be Infinity"));
            }

            return helper;
        }

        public static ValidationHelper<double> IsGreaterThan(this ValidationHelper<double> helper, double limit, string messageOverride = null, string limitFormat = "N0")
        {
            // The comparison is negated rather than inverted so that NaN fails: NaN > 5 is false,
            // so a failure is added. The other double range checks work the same way.
            if (!(helper.Value > limit))
            {
                helper.Validations.Add(new ValidationResult(false, messageOverride ?? $"Must be > {limit.ToString(limitFormat)}"));
            }

            return helper;
        }

        public static ValidationHelper<double> IsGreaterThanOrEqualTo(this ValidationHelper<double> helper, double limit, string messageOverride = null, string limitFormat = "N0")
        {
            if (!(helper.Value >= limit))
            {
                helper.Validations.Add(new ValidationResult(false, messageOverride ?? $"Must be ≥ {limit.ToString(limitFormat)}"));
            }

            return helper;
        }

        public static ValidationHelper<double> IsLessThan(this ValidationHelper<double> helper, double limit, string messageOverride = null, string limitFormat = "N0")
        {
            if (!(helper.Value < limit))
            {
                helper.Validations.Add(new ValidationResult(false, messageOverride ?? $"Must be < {limit.ToString(limitFormat)}"));
            }

            return helper;
        }

        public static ValidationHelper<double> IsLessThanOrEqualTo(this ValidationHelper<double> helper, double limit, string messageOverride = null, string limitFormat = "N0")
        {
            if (!(helper.Value <= limit))
            {
                helper.Validations.Add(new ValidationResult(false, messageOverride ?? $"Must be ≤ {limit.ToString(limitFormat)}"));
            }

            return helper;
        }
    }

    public class CompositeValidator : List<IValidatable>, IValidatable
    {
        public CompositeValidator(params IValidatable[] validatables)
            : base(validatables)
        {
        }

        public CompositeValidator()
        {
        }

        public ValidationResult Validate()
        {
            var errors = new List<string>();
            // Null entries are skipped here, whereas ValidateAll counts a null item as a failure.
            foreach (var validatable in this.Where(x => x != null))
            {
                var result = validatable.Validate();
                if (result.Success == false)
                {
                    errors.Add(result.Message);
                }
            }

            return errors.ToValidationResult();
        }
    }

    /// <summary>
    /// For values a and b, Initialize().Hash(a).Hash(b) gives (17*37 + hash(a))*37 + hash(b), the
    /// same as the static Hash(a, b). Null values contribute 0, and the struct is immutable, so
    /// each Hash returns a new instance.
    /// </summary>
    public struct HashCodeHelper
    {
        private const int HashCodeMultiplier = 37;
        private const int HashCodeInitializer = 17;

        public int Value { get; }

        public HashCodeHelper(int value)
        {
            Value = value;
        }

        public static int Hash<T1, T2>(T1 t1, T2 t2)
        {
            var runningSum = HashCodeInitializer * HashCodeMultiplier;
            // Starting from 629 (17*37), each earlier value is added and then multiplied by 37.
            // The last value is only added.
            runningSum = (runningSum + (t1?.GetHashCode() ?? 0)) * HashCodeMultiplier;
            runningSum += t2?.GetHashCode() ?? 0;
            return runningSum;
        }

        public static int Hash<T1, T2, T3>(T1 t1, T2 t2, T3 t3)
        {
            var runningSum = HashCodeInitializer * HashCodeMultiplier;
            runningSum = (runningSum + (t1?.GetHashCode() ?? 0)) * HashCodeMultiplier;
            runningSum = (runningSum + (t2?.GetHashCode() ?? 0)) * HashCodeMultiplier;
            runningSum += t3?.GetHashCode() ?? 0;
            return runningSum;
        }

        public static HashCodeHelper Initialize()
        {
            return new HashCodeHelper(HashCodeInitializer);
        }

        public HashCodeHelper Hash<T>(T value)
        {
            return new HashCodeHelper((Value * HashCodeMultiplier) + (value?.GetHashCode() ?? 0));
        }
    }

    public static class ICopiesByValueExt
    {
        /// <summary>
        /// The query is deferred, so every enumeration calls Copy again and yields fresh copies;
        /// nulls are dropped rather than copied.
        /// </summary>
        public static IEnumerable<T> CopyAll<T>(this IEnumerable<T> items) where T : ICopiesByValue<T>
        {
            return items
                .Where(x => x != null)
                .Select(x => x.Copy());
        }
    }

    public class ValidationResult
    {
        public ValidationResult(bool success, string message)
        {
            this.Success = success;
            this.Message = message;
        }

        public bool Success { get; }
        public string Message { get; }

        /// <summary>
        /// The checks in this file return this shared Successful instance for every success, so
        /// success messages are always empty.
        /// </summary>
        public static ValidationResult Failure = new ValidationResult(false, string.Empty);
        public static ValidationResult Successful = new ValidationResult(true, string.Empty);
    }

    public static class ValidationExt
    {
        /// <summary>
        /// Null input fails with a fixed message and an empty sequence succeeds. Otherwise all
        /// messages are joined: ["A", "B"] with ", " gives "A, B", and with no delimiter they are
        /// joined by Environment.NewLine.
        /// </summary>
        public static ValidationResult ToValidationResult(this IEnumerable<string> errors, string delimiter = null)
        {
            if (errors == null)
            {
                return new ValidationResult(false, "Null input is invalid.");
            }
            else
            {
                if (errors.Any())
                {
                    return new ValidationResult(false, String.Join(delimiter ?? Environment.NewLine, errors));
                }
                else
                {
                    return ValidationResult.Successful;
                }
            }
        }

        /// <summary>
        /// An empty sequence succeeds, while each null item adds "Null input is invalid." to the
        /// combined failure message.
        /// </summary>
        public static ValidationResult ValidateAll<T>(this IEnumerable<T> items, string delimiter = null) where T : IValidatable
        {
            if (items == null)
            {
                return new ValidationResult(false, "Null input is invalid.");
            }
            else
            {
                if (items.Any())
                {
                    var errors = new List<string>();
                    foreach (var item in items)
                    {
                        var result = item.validateWithNullCheck();
                        if (result.Success == false)
                        {
                            errors.Add(result.Message);
                        }
                    }

                    return errors.ToValidationResult(delimiter);
                }
                else
                {
                    return ValidationResult.Successful;
                }
            }
        }

        private static ValidationResult validateWithNullCheck(this IValidatable input)
        {
            if (input != null)
            {
                return input.Validate();
            }
            else
            {
                return new ValidationResult(false, "Null input is invalid.");
            }
        }

        public static bool IsValid(this IValidatable input)
        {
            // A null input returns false instead of throwing.
            return input.validateWithNullCheck().Success;
        }

        public static Validator<double> ReplaceNanWith(this Validator<double> validator, double replacement)
        {
            // A null validator becomes one that always succeeds. NaN is swapped for the
            // replacement before the wrapped validator is called; any other value is passed
            // through unchanged.
            validator = validator ?? (x => ValidationResult.Successful);
            return x => Double.IsNaN(x) == false ? validator(x) : validator(replacement);
        }
    }

    public class ValidationHelper<T> : IValidatable, ICopiesByValue<ValidationHelper<T>>
    {
        public ValidationHelper(T value)
        {
            this.Value = value;
        }

        public T Value { get; }

        public List<ValidationResult> Validations { get; } = new List<ValidationResult>();

        public ValidationResult Validate()
        {
            if (this.Validations.Count > 0)
            {
                // Failure messages are joined in the order the checks ran, one per line.
                return new ValidationResult(false, String.Join(Environment.NewLine, this.Validations.Select(x => x.Message)));
            }
            else
            {
                return ValidationResult.Successful;
            }
        }

        public ValidationHelper<T> Copy()
        {
            // The copy gets its own list holding the same result objects, so checks added to the
            // copy do not change this helper.
            var result = new ValidationHelper<T>(this.Value);
            result.Validations.AddRange(this.Validations);
            return result;
        }
    }
}
