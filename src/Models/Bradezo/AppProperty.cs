/*
 * Plain record of a named string value with an active flag and created and modified audit fields;
 * every member is optional.
 */
namespace TelviRia.Models.Bradezo;

public class AppProperty
{
    public int AppPropertyPK { get; set; }

    public string? Name { get; set; }

    public string? Value { get; set; }

    public bool? IsActive { get; set; }

    public string? CreatedBy { get; set; }

    public DateTime? CreateDate { get; set; }

    public string? ModifiedBy { get; set; }

    public DateTime? ModifiedDate { get; set; }
}
