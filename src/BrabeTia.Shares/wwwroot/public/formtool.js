// The public pages' form helpers, imported as a module.

// Member centre: closes the gift-voucher cash-out form once it is sent.
export function hideVApp() {
    var form = document.getElementById('vApp');
    if (form) form.style.display = 'none';
}
