/*
 * Product or chemical entry on a ticket location. It holds the planned dosage rate and allocated
 * amount next to the used quantity and actual dosage rate, along with item and EPA numbers, audit
 * fields and an IsUploaded flag. The location key is nullable here, although the image model's is
 * not.
 */
namespace TelviRia.Models.Bradezo;

public class WorkOrderTicketLocationProduct
{
    public int WorkOrderTicketLocationProductPk { get; set; }
    public int? WorkOrderTicketLocationPk { get; set; }
    public int? CemmchemicalPK { get; set; }
    public string? ItemNumber { get; set; }
    public decimal? DosageRate { get; set; }
    public string? DosageRateUnitOfMeasure { get; set; }
    public decimal? AllocatedAmount { get; set; }
    public decimal? UsedQuantity { get; set; }
    public string? UnitOfMeasure { get; set; }
    public string? EpaNumber { get; set; }
    public string? Description { get; set; }
    public int? MaxCoverageRate { get; set; }
    public bool? IsChemical { get; set; }
    public decimal? ActualDosageRate { get; set; }
    public string? ModifiedBy { get; set; }
    public DateTimeOffset? ModifiedDate { get; set; }
    public string? CreatedBy { get; set; }
    public DateTimeOffset? CreatedDate { get; set; }
    public bool IsUploaded { get; set; }
}
