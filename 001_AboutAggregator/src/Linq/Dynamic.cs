// The code's Dynamic LINQ (DynamicClass, string GroupBy/Select/OrderBy on IQueryable) is served by the package
// System.Linq.Dynamic.Core 1.7.4 (global using in the csproj); this namespace is what the code's using names.
namespace AboutAggregator.Linq.Dynamic
{
}
