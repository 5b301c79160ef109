/* Stands in for LinkedIn's page scripts: cookie banner, Google sign-in button, profile photo and cover dialogs,
   share box, follow/connect/like/comment. Every control uses element listeners (the posting task blocks default
   click actions at document level). */
(() => {
  const $ = (s, r = document) => r.querySelector(s), $$ = (s, r = document) => [...r.querySelectorAll(s)];
  const el = html => { const t = document.createElement('template'); t.innerHTML = html.trim(); return t.content.firstElementChild; };
  const click = (node, fn) => node && node.addEventListener('click', fn);
  const esc = s => String(s).replace(/[&<>"]/g, c => ({ '&': '&amp;', '<': '&lt;', '>': '&gt;', '"': '&quot;' })[c]);
  const icon = name => `<svg data-test-icon="${name}" xmlns="http://www.w3.org/2000/svg" viewBox="0 0 24 24" width="24" height="24" aria-hidden="true"><rect x="3" y="7" width="18" height="12" rx="2" fill="currentColor"/><circle cx="12" cy="13" r="3.5" fill="#fff"/></svg>`;
  const NOT_IMAGE = "This file isn't an image. Choose a JPG, PNG or GIF file.";
  const TOO_SMALL = 'This image is too small. Choose an image at least 400 × 100 pixels.';

  // Voyager calls carry the csrf-token taken from JSESSIONID, as LinkedIn's own scripts do.
  async function api(method, url, body) {
    const csrf = (document.cookie.match(/JSESSIONID="?([^";]+)/) || [])[1] || '';
    const r = await fetch(url, { method, body, headers: { 'csrf-token': csrf } });
    const json = await r.json().catch(() => ({}));
    if (!r.ok) throw new Error(json.message || r.statusText);
    return json;
  }
  const safely = fn => async e => { try { await fn(e); } catch (x) { toast(x.message); } };

  function toast(message) {
    $$('.artdeco-toast-item').forEach(t => t.remove());
    const t = el(`<div class="artdeco-toast-item"><div class="artdeco-toast-item__content"><li-icon type="error-pebble-icon"></li-icon><p>${esc(message)}</p></div></div>`);
    document.body.append(t);
    setTimeout(() => t.remove(), 10000);
  }

  function dialog(cls, html) {
    const d = el(`<div role="dialog" aria-modal="true" class="artdeco-modal ${cls}"><button type="button" class="artdeco-modal__dismiss" aria-label="Dismiss">×</button>${html}</div>`);
    click($('.artdeco-modal__dismiss', d), () => d.remove());
    document.body.append(d);
    return d;
  }

  const loadImage = file => new Promise((ok, fail) => {
    const img = new Image();
    img.onload = () => ok(img);
    img.onerror = fail;
    img.src = URL.createObjectURL(file);
  });

  // Cookie banner
  click($('#artdeco-global-alert-container button[data-test-global-alert-action="0"]'), () => {
    document.cookie = 'li_gc=1; domain=.www.linkedin.com; path=/; max-age=31536000; secure; samesite=none';
    $('#artdeco-global-alert-container').remove();
  });

  click($('button.alternate-signin__btn--google'), e => { location.href = e.currentTarget.dataset.href; });

  // Profile photo: edit button → dialog → camera → file input → preview + apply → upload, dialog removed.
  click($('button.profile-photo-edit__edit-btn'), () => {
    const d = dialog('profile-photo-edit', `<h2>Profile photo</h2><img class="profile-photo-edit__current" src="${$('img.profile-photo-edit__preview').src}" alt="">
      <div class="profile-photo-cropper"></div><button type="button" class="profile-photo-edit__camera artdeco-button">${icon('camera-medium')}<span>Add photo</span></button>`);
    click($('.profile-photo-edit__camera', d), () => {
      if ($('input[type=file]', d)) return;
      const input = el('<input type="file" accept="image/*">');
      $('.profile-photo-cropper', d).before(input);
      input.addEventListener('change', async () => {
        const file = input.files[0];
        if (!file) return;
        let img;
        try { img = await loadImage(file); } catch { return toast(NOT_IMAGE); }
        const apply = el('<button type="button" class="profile-photo-cropper__apply-action artdeco-button artdeco-button--primary">Apply</button>');
        $('.profile-photo-cropper', d).replaceChildren(el(`<img class="profile-photo-cropper__preview" src="${img.src}" alt="">`), apply);
        click(apply, safely(async () => {
          const r = await api('POST', '/voyager/api/me/photo', file);
          $('img.profile-photo-edit__preview').src = r.url;
          d.remove();
        }));
      });
    });
  });

  // Cover: the dialog's file input is there at once; too small or not an image → error toast.
  click($('button[aria-label="Edit background"]'), () => {
    const d = dialog('profile-background-edit', '<h2>Background photo</h2><input type="file" accept="image/*"><div class="profile-background-edit__preview"></div>');
    const input = $('input[type=file]', d);
    input.addEventListener('change', async () => {
      const file = input.files[0], box = $('.profile-background-edit__preview', d);
      box.replaceChildren();
      $$('.artdeco-toast-item').forEach(t => t.remove());
      if (!file) return;
      let img;
      try { img = await loadImage(file); } catch { return toast(NOT_IMAGE); }
      if (img.naturalWidth < 400 || img.naturalHeight < 100) return toast(TOO_SMALL);
      const apply = el('<button type="button" class="artdeco-button artdeco-button--primary">Apply</button>');
      box.append(el(`<img src="${img.src}" alt="">`), apply);
      click(apply, safely(async () => {
        const r = await api('POST', '/voyager/api/me/cover', file);
        $('img.profile-background-image__image').src = r.url;
        d.remove();
      }));
    });
  });

  // Share box: editor view ⇄ media view inside one dialog.
  click($('div.share-box-feed-entry__top-bar button'), () => {
    const files = [];
    const d = dialog('share-box', '<div class="share-box__content"></div>');
    const box = $('.share-box__content', d);
    const editor = el('<div class="editor-content ql-editor" contenteditable="true" role="textbox" aria-label="Text editor for creating content"></div>');
    const thumbs = () => files.map(f => `<li><img src="${f.url}" alt="${esc(f.file.name)}"></li>`).join('');

    function editorView() {
      const s = el(`<div class="share-creation-state"><h2>Create a post</h2></div>`);
      s.append(editor,
        el(`<ul class="share-creation-state__attachments">${thumbs()}</ul>`),
        el(`<div class="artdeco-carousel__content"><button type="button" aria-label="Add media">${icon('image-medium')}</button></div>`),
        el('<div class="share-creation-state__footer"><button type="button" class="artdeco-button artdeco-button--primary">Post</button></div>'));
      box.replaceChildren(s);
      click($('.artdeco-carousel__content button', s), mediaView);
      click($('.share-creation-state__footer button', s), safely(post));
    }

    function mediaView() {
      const m = el(`<div class="share-media-editor"><h2>Editor</h2><ul class="share-media-editor__list"></ul><div class="share-media-editor__input"></div>
        <div class="share-box-footer__main-actions"><button type="button" class="artdeco-button artdeco-button--primary">Next</button></div></div>`);
      box.replaceChildren(m);
      const render = () => {
        $('ul', m).innerHTML = thumbs();
        if (files.length && !$('.share-media-editor__add', m)) {
          const add = el(`<button type="button" class="share-media-editor__add" aria-label="Add">${icon('add-medium')}</button>`);
          click(add, addInput);
          $('ul', m).after(add);
        }
      };
      function addInput() {
        if ($('#media-editor-file-selector__file-input', m)) return;
        const input = el('<input type="file" id="media-editor-file-selector__file-input" accept="image/*" multiple>');
        input.addEventListener('change', () => {
          for (const file of input.files) files.push({ file, url: URL.createObjectURL(file) });
          if (!input.files.length) return;
          input.remove();
          render();
        });
        $('.share-media-editor__input', m).append(input);
      }
      render();
      addInput();
      click($('.share-box-footer__main-actions button', m), editorView);
    }

    async function post() {
      const text = editor.innerText.trim();
      if (!text && !files.length) return;
      const form = new FormData();
      form.append('text', text);
      files.forEach(f => form.append('files', f.file));
      const r = await api('POST', '/voyager/api/posts', form);
      d.remove();
      const node = el(r.html);
      $('#feed')?.prepend(node);
      bindPost(node);
    }

    editorView();
  });

  // Member/company page actions
  click($('main button.follow'), safely(async e => {
    const b = e.currentTarget, on = b.getAttribute('aria-pressed') !== 'true';
    const r = await api(on ? 'PUT' : 'DELETE', '/voyager/api/follows/' + b.dataset.target);
    b.setAttribute('aria-pressed', String(r.following));
    b.textContent = r.following ? 'Following' : 'Follow';
    $('.follower-count').textContent = r.followers;
  }));
  click($('main button.connect'), safely(async e => {
    const b = e.currentTarget;
    if (b.getAttribute('aria-pressed') === 'true') return;
    await api('PUT', '/voyager/api/invitations/' + b.dataset.slug);
    b.setAttribute('aria-pressed', 'true');
    b.textContent = 'Pending';
  }));

  function bindPost(p) {
    const id = p.dataset.urn.split(':').pop();
    click($('button.react-button__trigger', p), safely(async e => {
      const b = e.currentTarget, on = b.getAttribute('aria-pressed') !== 'true';
      const r = await api(on ? 'PUT' : 'DELETE', `/voyager/api/posts/${id}/like`);
      b.setAttribute('aria-pressed', String(r.liked));
      $('.likes-count', p).textContent = r.likes;
    }));
    click($('button.comment-button', p), () => {
      if ($('.comments-comment-box', p)) return;
      const box = el('<div class="comments-comment-box"><div class="ql-editor" contenteditable="true" role="textbox" aria-label="Add a comment…"></div><button type="button" class="comments-comment-box__submit-button artdeco-button artdeco-button--primary">Post</button></div>');
      $('.comments-comments-list', p).before(box);
      click($('button', box), safely(async () => {
        const editor = $('.ql-editor', box), text = editor.innerText.trim();
        if (!text) return;
        const r = await api('POST', `/voyager/api/posts/${id}/comments`, text);
        $('.comments-comments-list', p).append(el(r.html));
        $('.comments-count', p).textContent = r.comments;
        editor.textContent = '';
      }));
    });
  }
  $$('.feed-shared-update-v2').forEach(bindPost);
})();
