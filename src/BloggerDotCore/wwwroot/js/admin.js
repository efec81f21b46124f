// The admin screens' one shared script: a connection to a hub, and form posts with the
// antiforgery token of the page.

// Connects to the hub at path; handlers maps each reply the hub sends to a function.
// Returns invoke(method, ...args), which waits for the connection before it calls.
function hub(path, handlers) {
    const connection = new signalR.HubConnectionBuilder().withUrl(path).build();
    for (const name in handlers) {
        connection.on(name, handlers[name]);
    }
    const started = connection.start();
    return (method, ...args) => started.then(() => connection.invoke(method, ...args)).catch(error => show(error.toString()));
}

// Posts a FormData to url with the page's antiforgery token; resolves to the answer's text.
function post(url, formData) {
    const token = document.querySelector('meta[name="csrf-token"]').content;
    return fetch(url, { method: 'POST', body: formData, headers: { 'X-CSRF-TOKEN-HEADERNAME': token } }).then(response => response.text());
}

// Shows a result text at the foot of the screen.
function show(text) {
    document.getElementById('result').textContent = text;
}

// The values of the checked boxes named name.
function checkedValues(name) {
    return Array.from(document.querySelectorAll('input[name="' + name + '"]:checked')).map(x => x.value);
}

// Escapes text for HTML.
function esc(text) {
    return String(text ?? '').replace(/[&<>"']/g, c => '&#' + c.charCodeAt(0) + ';');
}
