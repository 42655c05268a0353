/*
 * Turns the Url parameter into a QR code during initialization and stores the PNG image as base64
 * text in QRText for the component to display.
 */
using ZenleRen365.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Radzen.Blazor;
using System;
using System.Threading.Tasks;
using QRCoder;

namespace ValdaDex.Pages
{
    public partial class QRCode
    {
        [Parameter]
        public string Url { get; set; }
        public string QRText { get; set; }
        [Inject]
        private IStringLocalizer<zenleRen365Strings> Loc { get; set; }

        protected override Task OnInitializedAsync()
        {
            QRCodeGenerator qrGenerator = new QRCodeGenerator();
            QRCodeData qrCodeData = qrGenerator.CreateQrCode(Url, QRCodeGenerator.ECCLevel.Q);
            PngByteQRCode qrCode = new PngByteQRCode(qrCodeData);
            // Twenty pixels per module, so the PNG grows as the Url gets longer.
            byte[] qrCodeBytes = qrCode.GetGraphic(20);


            // Runs only at initialization, so later changes to Url are not re-encoded.
            QRText = Convert.ToBase64String(qrCodeBytes);
            return base.OnInitializedAsync();
        }


    }
}
