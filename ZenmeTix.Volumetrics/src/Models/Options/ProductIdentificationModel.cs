/*
 * Holds which products are identified and which surface-loss and shrinkage flags are set, as a
 * bindable model. Setters pass the backing field, the value and the RaisePropertyChanged delegate
 * to MutateAndNotify, and the delegate raises PropertyChanged. Copy builds a separate instance and
 * gives it its own product list.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Serilog;
using ZenmeTix.Extensions;

namespace ZenmeTix.Volumetrics.Models.Options
{
  public class ProductIdentificationModel : INotifyPropertyChanged
  {
    /// <summary>
    /// A new model starts with a list holding only PrimaryOil, and every flag is false.
    /// </summary>
    private ProductList _Products = new ProductList { ZenmeTix.Volumetrics.Products.PrimaryOil };
    private bool _UseComplexTrap = false;
    private bool _CondensateShrinkage;
    private bool _SurfaceLossFuelFlared;
    private bool _SurfaceLossInerts = false;

    public bool UseComplexTrap
    {
      get => _UseComplexTrap;
      set => this.MutateAndNotify(ref _UseComplexTrap, value, RaisePropertyChanged);
    }

    public ProductList Products
    {
      get => _Products;
      set => this.MutateAndNotify(ref _Products, value, RaisePropertyChanged);
    }

    public bool CondensateShrinkage
    {
      get => _CondensateShrinkage;
      set => this.MutateAndNotify(ref _CondensateShrinkage, value, RaisePropertyChanged);
    }

    public bool SurfaceLossFuelFlared
    {
      get => _SurfaceLossFuelFlared;
      set => this.MutateAndNotify(ref _SurfaceLossFuelFlared, value, RaisePropertyChanged);
    }

    public bool SurfaceLossInerts
    {
      get => _SurfaceLossInerts;
      set => this.MutateAndNotify(ref _SurfaceLossInerts, value, RaisePropertyChanged);
    }

    public event PropertyChangedEventHandler PropertyChanged;

    protected Action<PropertyChangedEventArgs> RaisePropertyChanged => args =>
    {
      PropertyChanged?.Invoke(this, args);
    };

    public ProductIdentificationModel Copy()
    {
      var productIdentification = new ProductIdentificationModel();
      productIdentification.UseComplexTrap = UseComplexTrap;
      // This wraps a fresh List from ToList, so adding or removing products on the copy leaves the
      // source list unchanged. If Products was set to null, ToList throws ArgumentNullException
      // here.
      productIdentification.Products = new ProductList(Products.ToList());
      productIdentification.CondensateShrinkage = CondensateShrinkage;
      productIdentification.SurfaceLossFuelFlared = SurfaceLossFuelFlared;
      productIdentification.SurfaceLossInerts = SurfaceLossInerts;

      return productIdentification;
    }
  }
}
