INSERT INTO TIME_ZONE VALUES (1, '(UTC+01:00) Madrid'), (2, '(UTC-05:00) Bogotá');
INSERT INTO EDIFICIO VALUES (1, 34, 1, 'Sede Madrid', 'Calle Mayor 1'), (2, 57, 2, 'Sede Bogotá', 'Carrera 7 # 71');
INSERT INTO SALA VALUES (1, 1, 'Sala Goya', 'Planta 2', 'R', 'goya@localhost', 1, 0, 12, 'Proyector'),
                        (2, 2, 'Sala Botero', 'Piso 5', 'V', 'botero@localhost', 0, 1, 8, NULL);
INSERT INTO LOG_OPERACIONES_SALAS (ID_SALA, USUARIO_OPERACION, FECHA_OPERACION, OPERACION, FECHA, HORA_INI, HORA_FIN,
    DESCRIPCION, OBSERVACIONES, REPETICIONES, FECHA_CREACION)
VALUES (1, 'aprobador', '2027-03-01 09:15:00', 1, '2027-03-10', '09:00:00', '10:30:00', 'Comité', 'Línea 1
Línea 2', 3, '2027-02-20'),
       (2, 'aprobador', '2027-03-02 10:00:00', NULL, '2027-03-31', '16:00:00', '17:00:00', 'Formación', NULL, 1, NULL),
       (1, 'aprobador', '2027-04-01 08:00:00', 0, '2027-04-15', '12:00:00', '13:00:00', 'Visita', NULL, NULL, NULL);
