/*
 * Checks objects against their data-annotation attributes and wraps the resulting errors. Three
 * custom attributes check that a value forms a full path, an absolute URI, or a non-empty list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace AboutUtil
{
    public class EntityValidationResult
    {
        public IList<ValidationResult> Errors { get; private set; }
        public bool HasError
        {
            get { return Errors.Count > 0; }
        }

        /// <summary>
        /// A null list becomes an empty one, so HasError and Errors can be read without null
        /// checks.
        /// </summary>
        public EntityValidationResult(IList<ValidationResult> errors = null)
        {
            Errors = errors ?? new List<ValidationResult>();
        }
    }

    public class EntityValidator<T> where T : class
    {
        public EntityValidationResult Validate(T entity)
        {
            var errors = new List<ValidationResult>();
            var context = new ValidationContext(entity, null, null);
            // Passing true checks every attribute on each property, not only Required. Errors are
            // collected rather than thrown, and the return value is ignored because the list
            // already holds them.
            Validator.TryValidateObject(entity, context, errors, true);

            return new EntityValidationResult(errors);
        }
    }

	// ValidationAttributeクラスを継承して、検証を行う属性クラスを作る
	public class PathAttribute : ValidationAttribute
	{
		public bool IgnoreNull { get; set; }

		public override bool IsValid(object value)
		{
			try
			{
				// Without IgnoreNull, a null value fails: its ToString call throws and the catch
				// returns false.
				if (IgnoreNull && value == null)
				{
					return true;
				}

				var check = System.IO.Path.GetFullPath(value.ToString());

				return true;
			}
			catch (System.Exception)
			{
				return false;
			}
		}
	}

	public class UriAttribute : ValidationAttribute
	{
		public override bool IsValid(object value)
		{
			try
			{
				var check = new Uri(value.ToString());
				return check.IsAbsoluteUri;
			}
			catch (System.Exception)
			{
				return false;
			}
		}
	}

	public class AnyAttribute : ValidationAttribute
	{
		public override bool IsValid(object value)
		{
			try
			{
				// A value that is not an IList becomes null here, so reading Count throws and the
				// attribute reports false.
				var check = (value as System.Collections.IList).Count;
				return check > 0;
			}
			catch (System.Exception)
			{
				return false;
			}
		}
	}
}
