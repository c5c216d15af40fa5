// The site's own script: the functions the pages call through JS interop.

// The Facebook pixel is an ad service and is not loaded here; fbq stands in for it and only
// keeps the events it is given.
window.fbq = window.fbq || function () { (window.fbq.queue = window.fbq.queue || []).push(arguments); };

// Saves a file a page sends as a .NET stream (the order export) through a temporary link.
window.downloadFileFromStream = async (fileName, streamRef) => {
    const url = URL.createObjectURL(new Blob([await streamRef.arrayBuffer()]));
    const link = document.createElement("a");
    link.href = url;
    link.download = fileName;
    link.click();
    URL.revokeObjectURL(url);
};
