// The JS functions the app calls through IJSRuntime
window.getWindowDimensions = function () {
    return { width: window.innerWidth, height: window.innerHeight };
};

window.BlazorDownloadFile = function (fileName, base64) {
    const link = document.createElement('a');
    link.download = fileName;
    link.href = 'data:application/octet-stream;base64,' + base64;
    document.body.appendChild(link);
    link.click();
    link.remove();
};
