/*
 * Flattens a ticket location product into a PUT request body by copying each listed property once,
 * when the request is constructed. Later edits to the product do not reach the request, and the
 * request's setters do not write back to the product. Nulls on the product stay null in the
 * request.
 */
using TelviRia.Models.Bradezo;

namespace TelviRia.Models.Api;

public class PutWorkOrderTicketLocationProductRequest(WorkOrderTicketLocationProduct product)
{
    /// <summary>
    /// The one non-nullable value in the request; every other field may be null.
    /// </summary>
    public int WorkOrderTicketLocationProductPk { get; set; } = product.WorkOrderTicketLocationProductPk;
    public int? WorkOrderTicketLocationPk { get; set; } = product.WorkOrderTicketLocationPk;
    public int? CemmchemicalPK { get; set; } = product.CemmchemicalPK;
    public string? ItemNumber { get; set; } = product.ItemNumber;
    public decimal? DosageRate { get; set; } = product.DosageRate;
    public string? DosageRateUnitOfMeasure { get; set; } = product.DosageRateUnitOfMeasure;
    public decimal? AllocatedAmount { get; set; } = product.AllocatedAmount;
    public decimal? UsedQuantity { get; set; } = product.UsedQuantity;
    public string? UnitOfMeasure { get; set; } = product.UnitOfMeasure;
    public string? EpaNumber { get; set; } = product.EpaNumber;
    public string? Description { get; set; } = product.Description;
    public int? MaxCoverageRate { get; set; } = product.MaxCoverageRate;
    public bool? IsChemical { get; set; } = product.IsChemical;
    public decimal? ActualDosageRate { get; set; } = product.ActualDosageRate;
    public string? ModifiedBy { get; set; } = product.ModifiedBy;
    public DateTimeOffset? ModifiedDate { get; set; } = product.ModifiedDate;
    public string? CreatedBy { get; set; } = product.CreatedBy;
    public DateTimeOffset? CreatedDate { get; set; } = product.CreatedDate;
}
