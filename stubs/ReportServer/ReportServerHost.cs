// Part of the Reporting Services stand-in: builds the web app that serves its two SOAP endpoints.
using Microsoft.ReportingServices.ReportExecution2005;
using Microsoft.ReportingServices.ReportService2010;
using SoapCore;

namespace VelviNex.Stubs.ReportServer;

public static class ReportServerHost
{
    public static WebApplication Create(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Services.AddSoapCore();
        builder.Services.AddSingleton<ReportCatalog>();
        builder.Services.AddSingleton<ReportingService2010Soap, ReportingService>();
        builder.Services.AddSingleton<ReportExecutionServiceSoap, ReportExecutionService>();

        // No authentication is configured, whereas a default report server requires Windows
        // authentication.
        var app = builder.Build();
        ((IApplicationBuilder)app).UseSoapEndpoint<ReportingService2010Soap>("/reportserver/reportservice2010.asmx", new SoapEncoderOptions(), SoapSerializer.XmlSerializer);
        ((IApplicationBuilder)app).UseSoapEndpoint<ReportExecutionServiceSoap>("/reportserver/reportexecution2005.asmx", new SoapEncoderOptions(), SoapSerializer.XmlSerializer);
        return app;
    }
}
