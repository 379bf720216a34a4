// The site's client script: the dialog and the windows that pages open.
function ShowDialog(url) {
    window.open(url, 'dialog', 'width=640,height=400');
    return null;
}

// Closes a dialog and refreshes the page that opened it.
function CloseDialog() {
    if (window.opener) window.opener.location.reload();
    window.close();
}

function OpenFullScreen(url) {
    window.open(url, '_blank');
}
