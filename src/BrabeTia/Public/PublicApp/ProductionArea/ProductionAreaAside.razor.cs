/*
 * Feeds the production area side menu. It loads the area classes whose LCID matches the current
 * culture and, for a positive Key, the area itself, so that CheckIsShow can give the class holding
 * that area the "show" class.
 */
using Microsoft.AspNetCore.Components;
using System.Collections.Generic;
using System.Linq;

namespace BrabeTia.Public.PublicApp.ProductionArea
{
    public partial class ProductionAreaAside
    {
        protected List<BrabeTia.Models.ProductionArea.ProductionAreaClass> productionAreaClasses = new List<BrabeTia.Models.ProductionArea.ProductionAreaClass>();

        protected BrabeTia.Models.ProductionArea.ProductionArea? productionArea;

        [Parameter]
        public int Key { get; set; }

        protected override void OnParametersSet()
        {
            productionAreaClasses = _context.ProductionAreaClass.Where(e => e.LCID == System.Globalization.CultureInfo.CurrentCulture.LCID).ToList();

            if (Key > 0)
            {
                // Not cleared when Key is zero or negative, so an area from an earlier Key stays
                // marked.
                productionArea = _context.ProductionArea.Where(e => e.ProductionAreaKey == Key).FirstOrDefault();
            }
        }

        protected string CheckIsShow(int classKey)
        {
            if (productionArea != null && productionArea.ProductionAreaClassKey == classKey)
            {
                return "show";
            }

            return "";
        }

    }
}
