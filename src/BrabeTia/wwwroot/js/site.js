// The site's own script: the functions the pages call through JS interop.

// The Facebook pixel is an ad service and is not loaded here; fbq stands in for it and only
// keeps the events it is given.
window.fbq = window.fbq || function () { (window.fbq.queue = window.fbq.queue || []).push(arguments); };

// TinyMCE 6 on the back office's textareas of class mceEditor. Its content CSS comes from
// /Tool/GetTinyMceCss (a script that sets tinyobj); its file picker opens the site's picker page
// /Tinmcefolders/{FileType}/{FromType} in a dialog, and that page hands the chosen file back
// through SelectImgJS, SelectFileJS or SelectMediaJS.
function TinyMceCss() {
    window.tinyMceCss = window.tinyMceCss || new Promise(function (resolve) {
        var script = document.createElement('script');
        script.src = '/Tool/GetTinyMceCss';
        script.onload = script.onerror = function () { resolve(window.tinyobj || []); };
        document.head.appendChild(script);
    });
    return window.tinyMceCss;
}

function TinyMceInit(options) {
    return tinymce.init(Object.assign({
        selector: 'textarea.mceEditor',
        height: 500,
        menubar: true,
        plugins: 'advlist autolink lists link image charmap preview anchor searchreplace visualblocks code fullscreen insertdatetime media table wordcount',
        toolbar: 'undo redo | blocks | bold italic forecolor backcolor | alignleft aligncenter alignright alignjustify | bullist numlist outdent indent | link image media table | code',
        promotion: false,
        branding: false,
        relative_urls: false,
        file_picker_types: 'file image media',
        file_picker_callback: function (callback, value, meta) {
            window.TinyMcePicked = callback;
            tinymce.activeEditor.windowManager.openUrl({
                title: '檔案', url: '/Tinmcefolders/' + meta.filetype + '/0', width: 1000, height: 600
            });
        }
    }, options));
}

function TinyMceLoader() {
    return TinyMceCss().then(function (css) { return TinyMceInit({ content_css: css }); });
}

// The e-paper's HTML is mailed, so its links and images keep the site's full address.
function EpaperTinyMceLoader() {
    return TinyMceInit({ remove_script_host: false, document_base_url: location.origin + '/' });
}

function TinyMceUnLoad() {
    tinymce.triggerSave();
    tinymce.remove();
}

function TinyMceGetValue(id) {
    var editor = tinymce.get(id);
    return editor ? editor.getContent() : document.getElementById(id).value;
}

var GetTinyMceContent = TinyMceGetValue;
var EpaperTinyMceGetValue = TinyMceGetValue;

function TinyMceSetContent(id, html) {
    var editor = tinymce.get(id);
    if (editor)
        editor.setContent(html || '');
    else
        document.getElementById(id).value = html || '';
}

function TriggerClick(id) {
    document.getElementById(id).click();
}

// Called in the picker page, which runs inside the editor's dialog: hands the file to the editor
// that opened it and closes the dialog.
function TinyMcePick(url, meta) {
    var host = window.parent !== window ? window.parent : window.opener;
    if (!host || !host.TinyMcePicked)
        return;
    host.TinyMcePicked(url, meta);
    host.tinymce.activeEditor.windowManager.close();
}

function SelectImgJS(url, alt, h, w) {
    TinyMcePick(url, h > 0 && w > 0 ? { alt: alt || '', height: String(h), width: String(w) } : { alt: alt || '' });
}

function SelectFileJS(url, alt, title) {
    TinyMcePick(url, { text: alt || '', title: title || '' });
}

function SelectMediaJS(url) {
    TinyMcePick(url, {});
}
