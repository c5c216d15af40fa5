// The back office's module of helpers, imported by the admin pages.
export function openwindow(url) {
    window.open(url, "_blank");
}
