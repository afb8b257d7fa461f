// Opens the given page (the edit form of a scanned document) in a dialog window.
function ShowDialog(url) {
    window.open(url, 'ShowDialog', 'width=800,height=600,resizable=yes,scrollbars=yes');
}
