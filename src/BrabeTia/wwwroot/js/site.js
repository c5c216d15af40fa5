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
// Cart: ticks or unticks the lines of the given ShopCarKeys, and a "select all" box.
window.shopCartChecked = function (keys, checked) {
    (keys || []).forEach(function (key) {
        var box = document.getElementById('shopcart-' + key);
        if (box) box.checked = checked;
    });
};
window.shopCartCheckedAll = function (id, checked) {
    document.querySelectorAll('[id="' + id + '"]').forEach(function (box) { box.checked = checked; });
};
// Bundles show folded: their parts' rows open with productExpand.
window.hideMixProducts = function () {
    document.querySelectorAll('.mixProducts').forEach(function (row) { row.style.display = 'none'; });
};
window.productExpand = function (id) {
    var row = document.getElementById(id);
    if (row) row.style.display = row.style.display === 'none' ? '' : 'none';
};
// Checkout: Enter in the coupon box applies the code (the box's change event), then it is cleared.
window.initEnterCoupon = function () {
    document.querySelectorAll('.enter-coupon').forEach(function (input) {
        input.onkeydown = function (e) {
            if (e.key === 'Enter') { e.preventDefault(); input.blur(); }
        };
    });
};
window.clearData = function () {
    document.querySelectorAll('.enter-coupon').forEach(function (input) { input.value = ''; });
};
// Submits a form of the page, e.g. the store map's.
window.formsubmit = function (id) {
    document.getElementById(id).submit();
};
// Member centre: the gift-voucher cash-out form opens from its button.
window.setVApp = function () {
    var open = document.getElementById('vAppOpen');
    var form = document.getElementById('vApp');
    if (open && form) open.onclick = function () { form.style.display = form.style.display === 'none' ? '' : 'none'; };
};
// Tabs and folded panels marked the Bootstrap 4 way (data-toggle="tab" / "collapse").
document.addEventListener('click', function (e) {
    var link = e.target.closest('[data-toggle="tab"], [data-toggle="collapse"]');
    if (!link) return;
    e.preventDefault();
    var target = document.querySelector(link.getAttribute('href'));
    if (!target) return;
    if (link.dataset.toggle === 'collapse') {
        target.classList.toggle('show');
        return;
    }
    link.closest('.nav').querySelectorAll('.nav-link').forEach(function (l) { l.classList.remove('active'); });
    target.parentElement.querySelectorAll(':scope > .tab-pane').forEach(function (p) { p.classList.remove('show', 'active'); });
    link.classList.add('active');
    target.classList.add('show', 'active');
});
// Carousels: without the carousel library, an .owl-carousel shows its items in one row that
// scrolls sideways.
window.owlCarousels = function () {
    document.querySelectorAll('.owl-carousel').forEach(function (e) {
        e.classList.add('owl-loaded');
        e.style.display = 'flex';
        e.style.overflowX = 'auto';
        e.style.gap = '1rem';
    });
};

// What a product, activity or production-area page starts after it is drawn.
window.init = function () {
    window.owlCarousels();
};

window.backToTop = function () {
    window.scrollTo({ top: 0, behavior: 'smooth' });
};

// Shows the first pane of a tab list and switches panes when another tab is clicked.
window.showFirstTab = function (id) {
    var list = document.getElementById(id);
    if (!list) return;
    var links = Array.prototype.slice.call(list.querySelectorAll('a[data-toggle="tab"]'));
    function show(link) {
        links.forEach(function (a) {
            a.classList.toggle('active', a === link);
            var pane = document.querySelector(a.getAttribute('href'));
            if (pane) {
                pane.classList.toggle('active', a === link);
                pane.classList.toggle('show', a === link);
            }
        });
    }
    links.forEach(function (a) {
        a.onclick = function (event) { event.preventDefault(); show(a); };
    });
    if (links.length) show(links[0]);
};

// The right side of the header (sign-in or member links, from Tool/Index) and the number of
// cart lines (Tool/GetUserData) in every .cart-count.
window.loadheaderleft = function () {
    return fetch('/Tool/Index', { credentials: 'same-origin' }).then(function (r) { return r.text(); }).then(function (html) {
        document.querySelectorAll('.header-right').forEach(function (e) { e.innerHTML = html; });
        return fetch('/Tool/GetUserData', { credentials: 'same-origin' });
    }).then(function (r) { return r.json(); }).then(function (data) {
        document.querySelectorAll('.cart-count').forEach(function (e) { e.textContent = data.cars; });
    });
};

// Loads the reCAPTCHA script once and puts its box in every .g-recaptcha of the page.
window.loadRecaptcha = function (src) {
    window.recaptchaReady = function () {
        document.querySelectorAll('.g-recaptcha').forEach(function (e) { window.grecaptcha.render(e); });
    };
    if (window.grecaptcha) {
        window.recaptchaReady();
        return;
    }
    var script = document.createElement('script');
    script.src = src + '?onload=recaptchaReady&render=explicit';
    document.body.appendChild(script);
};

// The newsletter form of the footer: AddEpaper/ answers with a script that tells the visitor
// how it went.
window.addEpaper = function (form) {
    var script = document.createElement('script');
    script.src = form.getAttribute('action') + '?OrderMail=' + encodeURIComponent(form.OrderMail.value);
    script.onload = script.onerror = function () { script.remove(); };
    document.body.appendChild(script);
    return false;
};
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

// The return form of /Public/backapply: a reCAPTCHA token is asked for on sending, put into
// the form's g-recaptcha-response and the form sent, with the browser's check of its fields.
window.onFormSubmit = function (e) {
    e.preventDefault();
    var form = document.getElementById('formwithgoogle');
    window.grecaptcha.ready(function () {
        window.grecaptcha.execute().then(function (token) {
            document.getElementById('g-recaptcha-response').value = token;
            form.requestSubmit();
        });
    });
};
