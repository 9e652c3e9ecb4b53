// The editor that FormattedTextField drives: the browser's own editing of a contenteditable element, with the
// field's toolbar acting on it through document.execCommand. The toolbar's buttons say what they do on their
// attributes (data-command and data-value, aria-pressed for a tool that toggles, popovertarget for one that opens
// the link form or a palette); this script acts on them and keeps aria-pressed in step with the selection.
// Each edit is reported to the field (Edited), and the field pulls the text back (content) when told that the
// writer paused (Paused) or left (Left). Pasted HTML is cleaned by the field (Paste) before it goes in.

const editors = new WeakMap();

/** Listens while the editor lives; dispose takes every listener away again. */
function listen(editor, target, type, handler, capture = false) {
    target.addEventListener(type, handler, capture);
    editor.listeners.push(() => target.removeEventListener(type, handler, capture));
}

/** The selection's range while it lies in the editor. */
function rangeIn(editable) {
    const selection = getSelection();
    const range = selection.rangeCount > 0 ? selection.getRangeAt(0) : null;
    return range && editable.contains(range.commonAncestorContainer) ? range : null;
}

/** Puts the focus back in the editor with the selection it last had, for a command from the toolbar or a popover. */
function restore(editable, editor) {
    const away = document.activeElement !== editable;
    editable.focus();
    if (editor.range && away) {
        getSelection().removeAllRanges();
        getSelection().addRange(editor.range);
    }
}

/** The element the selection starts in, or the editor itself. */
function at(editable) {
    const node = rangeIn(editable)?.startContainer;
    return (node?.nodeType === Node.TEXT_NODE ? node.parentElement : node) ?? editable;
}

function escaped(text) {
    const holder = document.createElement('div');
    holder.textContent = text;
    return holder.innerHTML;
}

/** Tells the field of an edit, and of the pause after the last one. */
function edited(editor) {
    editor.field.invokeMethodAsync('Edited');
    clearTimeout(editor.pause);
    editor.pause = setTimeout(() => editor.field.invokeMethodAsync('Paused'), editor.options.pause);
}

/** Toggles a block: back to a paragraph where the selection already stands in one of that kind. */
function block(editable, tag) {
    const inside = at(editable).closest(tag);
    document.execCommand('formatBlock', false, inside && editable.contains(inside) ? 'p' : tag);
}

/** Colours the selection (color or background-color), or takes the colour away with an empty value. */
function colour(editable, editor, property, value) {
    if (value) {
        document.execCommand('styleWithCSS', false, true);
        document.execCommand(property === 'color' ? 'foreColor' : 'hiliteColor', false, value);
        document.execCommand('styleWithCSS', false, false);
        return;
    }
    const range = rangeIn(editable);
    editable.querySelectorAll('[style]').forEach(styled => {
        if (range?.intersectsNode(styled)) {
            styled.style.removeProperty(property);
            if (!styled.getAttribute('style')) styled.removeAttribute('style');
        }
    });
    edited(editor);
}

/** Code within a line: the selection is wrapped in code, or the code it stands in is unwrapped. */
function code(editable, editor) {
    const inside = at(editable).closest('code');
    if (inside && editable.contains(inside)) {
        inside.replaceWith(...inside.childNodes);
        edited(editor);
    } else if (rangeIn(editable) && !rangeIn(editable).collapsed) {
        document.execCommand('insertHTML', false, `<code>${escaped(rangeIn(editable).toString())}</code>`);
    }
}

/** The table tools: a row or a column added after the cell with the selection, or it, its row or its table taken away. */
function table(editable, editor, command) {
    const cell = at(editable).closest('td, th');
    if (!cell || !editable.contains(cell)) return;
    const row = cell.parentElement;
    const whole = cell.closest('table');
    const index = cell.cellIndex;
    const blank = tag => Object.assign(document.createElement(tag), { innerHTML: '<br>' });
    if (command === 'row-add') {
        const added = document.createElement('tr');
        added.append(...[...row.cells].map(() => blank('td')));
        row.after(added);
    } else if (command === 'column-add') {
        [...whole.rows].forEach(each => each.cells[index]
            ? each.cells[index].after(blank(each.cells[index].tagName))
            : each.append(blank('td')));
    } else if (command === 'row-delete') {
        row.remove();
    } else if (command === 'column-delete') {
        [...whole.rows].forEach(each => each.cells[index]?.remove());
    }
    if (command === 'table-delete' || ![...whole.rows].some(each => each.cells.length > 0)) {
        whole.remove();
    }
    edited(editor);
}

/** Puts pictures in where the selection is, as data addresses; a file that is no picture or is too large is refused to the field. */
function pictures(editable, editor, files) {
    for (const file of files) {
        if (!/^image\/(png|jpeg|gif|webp)$/.test(file.type)) {
            editor.field.invokeMethodAsync('PictureRefused', 'type', file.size);
        } else if (file.size > editor.options.maxImageBytes) {
            editor.field.invokeMethodAsync('PictureRefused', 'size', file.size);
        } else {
            const reader = new FileReader();
            reader.onload = () => {
                restore(editable, editor);
                document.execCommand('insertImage', false, reader.result);
            };
            reader.readAsDataURL(file);
        }
    }
}

/** Pasted words go in as the field cleaned them: HTML is handed to Paste and what comes back is inserted. */
async function paste(editable, editor, event) {
    const data = event.clipboardData;
    if (!data) return;
    event.preventDefault();
    const files = [...data.files];
    if (files.length > 0 && !data.types.includes('text/html')) {
        pictures(editable, editor, files);
        return;
    }
    const html = data.getData('text/html')
        || data.getData('text/plain').split(/\r?\n/).map(line => escaped(line)).join('<br>');
    const range = rangeIn(editable)?.cloneRange();
    const cleaned = await editor.field.invokeMethodAsync('Paste',
        DotNet.createJSStreamReference(new TextEncoder().encode(html)));
    const clean = new TextDecoder().decode(await cleaned.arrayBuffer());
    editable.focus();
    if (range) {
        getSelection().removeAllRanges();
        getSelection().addRange(range);
    }
    document.execCommand('insertHTML', false, clean);
}

/** Runs a toolbar command, as its button's data-command and data-value name it. */
function run(editable, editor, command, value) {
    restore(editable, editor);
    const plain = {
        bold: 'bold', italic: 'italic', underline: 'underline', strike: 'strikeThrough',
        bulleted: 'insertUnorderedList', numbered: 'insertOrderedList', indent: 'indent', outdent: 'outdent',
        unlink: 'unlink', clear: 'removeFormat', undo: 'undo', redo: 'redo',
    }[command];
    if (plain) {
        document.execCommand(plain);
    } else if (command === 'heading') {
        block(editable, value.toLowerCase());
    } else if (command === 'quote') {
        block(editable, 'blockquote');
    } else if (command === 'code') {
        code(editable, editor);
    } else if (command === 'text-colour' || command === 'highlight') {
        colour(editable, editor, command === 'text-colour' ? 'color' : 'background-color', value);
    } else if (command === 'picture') {
        editor.toolbar.querySelector('input[data-pictures]')?.click();
    } else if (command === 'table') {
        const row = '<tr><td><br></td><td><br></td></tr>';
        document.execCommand('insertHTML', false, `<table><tbody>${row}${row}</tbody></table><p><br></p>`);
    } else if (command.startsWith('row-') || command.startsWith('column-') || command === 'table-delete') {
        table(editable, editor, command);
    }
    pressed(editable, editor);
}

/** Keeps each toggling tool's aria-pressed in step with the selection, and shows the table tools inside a table. */
function pressed(editable, editor) {
    const here = at(editable);
    const within = selector => Boolean(here.closest(selector) && editable.contains(here.closest(selector)));
    const states = {
        bold: () => document.queryCommandState('bold'),
        italic: () => document.queryCommandState('italic'),
        underline: () => document.queryCommandState('underline'),
        strike: () => document.queryCommandState('strikeThrough'),
        bulleted: () => within('ul'),
        numbered: () => within('ol'),
        quote: () => within('blockquote'),
        code: () => within('code'),
        heading: value => within(value.toLowerCase()),
    };
    editor.toolbar.querySelectorAll('[data-command][aria-pressed]').forEach(tool => {
        const state = states[tool.getAttribute('data-command')];
        if (state) tool.setAttribute('aria-pressed', String(state(tool.getAttribute('data-value') ?? '')));
    });
    const tableTools = editor.toolbar.querySelector('[data-in-table]');
    if (tableTools) tableTools.hidden = !within('td, th');
}

/** The tools a person can reach now: drawn and not dimmed. */
function tools(toolbar) {
    return [...toolbar.querySelectorAll('[data-tool]')].filter(tool => !tool.disabled && tool.getClientRects().length > 0);
}

/** One tool of the bar is in the tab order; the arrow keys, Home and End move the focus along the bar. */
function rove(toolbar, to, focus = true) {
    tools(toolbar).forEach(tool => tool.tabIndex = tool === to ? 0 : -1);
    if (focus) to?.focus();
}

/** The link form: opened with the address of the link the selection stands in; an address of a scheme the rules refuse is refused. */
function link(editable, editor, form, event) {
    const address = form.querySelector('input[name=address]');
    const refusal = form.querySelector('[data-link-refusal]');
    if (event.type === 'toggle') {
        if (event.newState !== 'open') return;
        address.value = at(editable).closest('a')?.getAttribute('href') ?? '';
        refusal.hidden = true;
        address.focus();
        return;
    }
    event.preventDefault();
    const written = address.value.trim();
    const scheme = /^([a-z][a-z0-9+.-]*):/i.exec(written)?.[1].toLowerCase();
    if (!scheme || !editor.options.schemes.includes(scheme)) {
        refusal.hidden = false;
        address.focus();
        return;
    }
    restore(editable, editor);
    form.hidePopover();
    if (rangeIn(editable)?.collapsed) {
        document.execCommand('insertHTML', false, `<a href="${escaped(written).replace(/"/g, '&quot;')}">${escaped(written)}</a>`);
    } else {
        document.execCommand('createLink', false, written);
    }
}

/**
 * FormattedTextField: makes the element editable and its toolbar act on it. Options: maxImageBytes, the largest
 * picture taken; enabled; pause, the milliseconds without an edit after which Paused is called; schemes, the
 * link schemes the rules keep.
 */
export function create(editable, toolbar, field, options) {
    dispose(editable);
    const editor = { toolbar, field, options, listeners: [], range: null, pause: 0 };
    editors.set(editable, editor);
    document.execCommand('defaultParagraphSeparator', false, 'p');
    setEnabled(editable, options.enabled);
    rove(toolbar, tools(toolbar)[0], false);

    listen(editor, editable, 'input', () => edited(editor));
    listen(editor, editable, 'paste', event => paste(editable, editor, event));
    listen(editor, editable, 'drop', event => {
        if (event.dataTransfer?.files.length > 0) {
            event.preventDefault();
            pictures(editable, editor, event.dataTransfer.files);
        }
    });
    listen(editor, document, 'selectionchange', () => {
        const range = rangeIn(editable);
        if (range) {
            editor.range = range.cloneRange();
            pressed(editable, editor);
        }
    });
    listen(editor, editable.parentElement, 'focusout', event => {
        if (!editable.parentElement.contains(event.relatedTarget)) {
            clearTimeout(editor.pause);
            field.invokeMethodAsync('Left');
        }
    });
    // The tools' buttons keep the focus and the selection in the editor when pressed.
    listen(editor, toolbar, 'mousedown', event => {
        if (event.target.closest('button')) event.preventDefault();
    });
    listen(editor, toolbar, 'click', event => {
        const button = event.target.closest('[data-command]');
        if (!button || button.disabled) return;
        run(editable, editor, button.getAttribute('data-command'), button.getAttribute('data-value') ?? '');
        button.closest('[popover]')?.hidePopover();
    });
    listen(editor, toolbar, 'keydown', event => {
        const reachable = tools(toolbar);
        const now = reachable.indexOf(document.activeElement);
        if (event.key === 'Escape' && !event.target.closest('[popover]')) {
            editable.focus();
        } else if (now >= 0 && ['ArrowRight', 'ArrowLeft', 'Home', 'End'].includes(event.key)) {
            event.preventDefault();
            const last = reachable.length - 1;
            const to = { ArrowRight: now === last ? 0 : now + 1, ArrowLeft: now === 0 ? last : now - 1, Home: 0, End: last }[event.key];
            rove(toolbar, reachable[to]);
        }
    });
    listen(editor, toolbar, 'toggle', event => {
        if (event.target.matches('form')) link(editable, editor, event.target, event);
    }, true);
    listen(editor, toolbar, 'submit', event => link(editable, editor, event.target, event));
    const chooser = toolbar.querySelector('input[data-pictures]');
    if (chooser) {
        listen(editor, chooser, 'change', () => {
            pictures(editable, editor, [...chooser.files]);
            chooser.value = '';
        });
    }
}

/** FormattedTextField: lets the person write in the editor, or not. */
export function setEnabled(editable, enabled) {
    editable.contentEditable = enabled ? 'true' : 'false';
}

/** A colour as the palette writes it, #rrggbb, in place of the rgb() the browser writes a style with. */
function hex(match, red, green, blue) {
    return '#' + [red, green, blue].map(part => Number(part).toString(16).padStart(2, '0')).join('');
}

/** The key FormattedTextField holds a picture's data address under: the base64url SHA-256 of its UTF-8. */
async function pictureKey(address) {
    const hash = new Uint8Array(await crypto.subtle.digest('SHA-256', new TextEncoder().encode(address)));
    return btoa(String.fromCharCode(...hash)).replace(/\+/g, '-').replace(/\//g, '_').replace(/=+$/, '');
}

/**
 * FormattedTextField: the editor's HTML as a stream of UTF-8, empty for an editor with nothing in it. Not whole,
 * each picture's data address is written as misadex-picture:<key>, which the field swaps back from those it holds;
 * where the browser cannot hash (no secure context) the addresses stay, which the field takes as they are.
 */
export async function content(editable, whole) {
    let html = editable.textContent.trim() || editable.querySelector('img, table, hr') ? editable.innerHTML : '';
    html = html.replace(/rgb\((\d+),\s*(\d+),\s*(\d+)\)/g, hex);
    if (!whole && globalThis.crypto?.subtle) {
        const addresses = [...new Set([...html.matchAll(/src="(data:image\/[^"]+)"/g)].map(match => match[1]))];
        for (const address of addresses) {
            html = html.replaceAll(`src="${address}"`, `src="misadex-picture:${await pictureKey(address)}"`);
        }
    }
    return new TextEncoder().encode(html);
}

/** FormattedTextField: puts the field's value, streamed as UTF-8 HTML, into the editor. */
export async function load(editable, stream) {
    editable.innerHTML = new TextDecoder().decode(await stream.arrayBuffer());
    const editor = editors.get(editable);
    if (editor) pressed(editable, editor);
}

/** FormattedTextField: the field stops being edited; the editor lets go of everything it listened to. */
export function dispose(editable) {
    const editor = editors.get(editable);
    if (!editor) return;
    clearTimeout(editor.pause);
    editor.listeners.forEach(stop => stop());
    editors.delete(editable);
    setEnabled(editable, false);
}
