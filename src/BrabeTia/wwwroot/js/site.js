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
