/*
 * Values entered in the create-report form, with the company, meter location and engineer details
 * all required at construction.
 */
namespace RENVETRO.Services.Interfaces.DialogService;

public sealed class CreateReportFormResult
{
    public required string CompanyName { get; init; }
    public required string CompanyContactInfo { get; init; }
    public required string MeterLocation { get; init; }
    public required string EngineerName { get; init; }
    public required string EngineerContactInfo { get; init; }
}
