/*
 * Defines a set of shared Product instances and extension queries over product collections. The
 * membership checks compare against these static instances through Contains, so they depend on the
 * caller's lists holding those instances or ones Product treats as equal. The filters classify
 * products by FluidType or AccountingCategory and return deferred LINQ sequences.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ZenmeTix.Helpers;
using ZenmeTix.Utility;

namespace ZenmeTix.Volumetrics
{
    public static class Products
    {

        #region Standard Products

        /// <summary>
        /// Each Product takes a name, a fluid type, an accounting category and a flag; here the
        /// flag is true only for the two Gas-type entries.
        /// </summary>
        static public Product PrimaryGas = new Product("Gas", ProductFluidType.Gas, ProductAccountingCategory.Revenue, true);
        static public Product PrimaryOil = new Product("Oil", ProductFluidType.Hydrocarbon, ProductAccountingCategory.Revenue, false);

        static public Product Ngl = new Product("NGL", ProductFluidType.Hydrocarbon, ProductAccountingCategory.Revenue, false);
        static public Product Condensate = new Product("Condensate", ProductFluidType.Hydrocarbon, ProductAccountingCategory.Revenue, false);
        static public Product CondensateFromSolutionGas = new Product("Condensate from Solution Gas", ProductFluidType.Hydrocarbon, ProductAccountingCategory.Revenue, false);
        static public Product CondensateFromFreeGas = new Product("Condensate from Non-Associated Gas", ProductFluidType.Hydrocarbon, ProductAccountingCategory.Revenue, false);

        static public Product SolutionGas = new Product("Solution Gas", ProductFluidType.Gas, ProductAccountingCategory.Revenue, true);

        static public Product Water = new Product("Water", ProductFluidType.Water, ProductAccountingCategory.Expense, false);

        static public Product Equivalent = new Product("Equivalent", ProductFluidType.Water, ProductAccountingCategory.Revenue, false);

        static public Product CO2 = new Product("CO2", ProductFluidType.Water, ProductAccountingCategory.Expense, false);

        #endregion Standard Products


        #region Helper Methods

        /// <summary>
        /// Builds a new list on every read, so callers may change the result without affecting one
        /// another; it holds six of the products above and leaves out Ngl, Condensate, Water and
        /// Equivalent.
        /// </summary>
        static public IProductList DefaultProductList { get { return new ProductList() { PrimaryOil, PrimaryGas, CondensateFromSolutionGas, CondensateFromFreeGas, SolutionGas, CO2 }; } }

        static public ProductList Copy(this IProductList source)
        {

            // Throws InvalidCastException if the source does not implement
            // ICopiesByValue<IProductList>, and the as-cast below returns null if the copy is not
            // a ProductList.
            var obj = ((ICopiesByValue<IProductList>)source).Copy();

            return obj as ProductList;

        }


        static public bool HasGas(this IEnumerable<Product> products) 
        {

            Ensure.ArgumentNotNull(products, "products");

            // One Gas-type product of any kind, such as SolutionGas, is enough for true.
            return products.Count(x => x.FluidType == ProductFluidType.Gas) >= 1;

        }


        static public bool HasOil(this IEnumerable<Product> products) 
        {
            
            Ensure.ArgumentNotNull(products, "products");

            return products.Count(x => x.FluidType == ProductFluidType.Hydrocarbon) >= 1;

        }


        static public bool HasOilAndGas(this IEnumerable<Product> products)
        {

            Ensure.ArgumentNotNull(products, "products");

            // Both fluid types must appear: the default list gives true, while a list holding only
            // PrimaryGas and SolutionGas gives false.
            return products.Count(x => x.FluidType == ProductFluidType.Hydrocarbon) >= 1 
                && products.Count(x => x.FluidType == ProductFluidType.Gas) >= 1;

        }
        

        static public bool HasPrimaryOil(this IEnumerable<Product> products)
        {

            Ensure.ArgumentNotNull(products, "products");

            return products.Contains(PrimaryOil);

        }


        static public bool HasPrimaryGas(this IEnumerable<Product> products)
        {

            Ensure.ArgumentNotNull(products, "products");

            return products.Contains(PrimaryGas);

        }


        static public bool IsPrimaryOilOnly(this IEnumerable<Product> products) 
        {

            Ensure.ArgumentNotNull(products, "products");

            // Only PrimaryGas has to be absent, so a list of PrimaryOil and SolutionGas still
            // counts as primary oil only.
            return products.Contains(PrimaryOil) && !products.Contains(PrimaryGas);

        }


        static public bool IsPrimaryGasOnly(this IEnumerable<Product> products) 
        {

            Ensure.ArgumentNotNull(products, "products");

            return !products.Contains(PrimaryOil) && products.Contains(PrimaryGas);

        }


        static public bool IsCO2Only(this IEnumerable<Product> products)
        {

            Ensure.ArgumentNotNull(products, "products");

            // Other products are ignored, so a list of CO2 and Water returns true.
            return !products.Contains(PrimaryOil) && !products.Contains(PrimaryGas) && products.Contains(CO2);

        }


        static public bool IsPrimaryOilAndGas(this IEnumerable<Product> products) 
        {


            Ensure.ArgumentNotNull(products, "products");

            return products.Contains(PrimaryOil) && products.Contains(PrimaryGas);

        }


         static public bool HasCO2(this IEnumerable<Product> products) 
         {

             Ensure.ArgumentNotNull(products, "products");

             return products.Contains(CO2);

         }


        static public bool AddSafely(this ProductList products, Product toAdd)
        {

            Ensure.ArgumentNotNull(products, "products");

            // Returns false and leaves the list unchanged when the product is already present, and
            // true after adding it.
            if (products.Contains(toAdd))
                return false;

            products.Add(toAdd);

            return true;

        }


        static public IEnumerable<Product> Hydrocarbons(this IEnumerable<Product> products) 
        {

            // The null check runs at call time, but the returned sequence is deferred and reflects
            // the list's contents when it is enumerated.
            Ensure.ArgumentNotNull(products, "products");

            // Gas and Hydrocarbon types both pass; for the default list this keeps five products
            // and drops only CO2.
            return products.Where(x => x.FluidType == ProductFluidType.Gas || x.FluidType == ProductFluidType.Hydrocarbon);

        }


        static public IEnumerable<Product> RevenueProducts(this IEnumerable<Product> products)
        {

            Ensure.ArgumentNotNull(products, "products");

            return products.Where(x => x.AccountingCategory == ProductAccountingCategory.Revenue);

        }


        static public IEnumerable<Product> ExpenseProducts(this IEnumerable<Product> products)
        {

            Ensure.ArgumentNotNull(products, "products");

            // On the default list only CO2 is Expense, so this yields just CO2, while
            // RevenueProducts yields the other five.
            return products.Where(x => x.AccountingCategory == ProductAccountingCategory.Expense);

        }


        static public IEnumerable<string> Names(this IEnumerable<Product> products)
        {

            Ensure.ArgumentNotNull(products, "products");

            // Each name comes from the product's Name, so PrimaryOil gives "Oil".
            return products.Select(x => x.Name);

        }
        #endregion Helper Methods

    }
}
