// The site's own script: the functions the pages call through JS interop.

// The Facebook pixel is an ad service and is not loaded here; fbq stands in for it and only
// keeps the events it is given.
window.fbq = window.fbq || function () { (window.fbq.queue = window.fbq.queue || []).push(arguments); };
